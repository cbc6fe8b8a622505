/*
 * Names a database object by server, database, schema and object name plus numeric ID and
 * SysObjectType, with value equality over all six.
 */
using ZalriLio.Shared.Utils.SmartAssembly;

namespace ZalriLio.SharedSSMS.ObjectExplorer
{
	public class ObjectName : DatabaseName
	{
		public string Schema { get; set; }
		public string Object { get; set; }
		public long ID { get; set; }

	    private SysObjectType _type;
		public SysObjectType Type
		{
		    get { return _type; }
            // Setting Type to SystemTable, including through the full constructor, also sets
            // IsSystemObject to true; no other Type value clears it, so the flag stays true once
            // set.
            set {
                _type = value;
                if(_type == SysObjectType.SystemTable)
                    IsSystemObject = true;
            }
		}

		public bool IsSystemObject { get; set; }

		public ObjectName(string objName)
		{
			Object = objName;
		}

		[DoNotCaptureVariables]
		public ObjectName(string server, string database, string schema, string obj, long id, SysObjectType type)
			: this(obj)
		{
			Server = server;
			Database = database;
			Schema = schema;
			ID = id;
			Type = type;
		}

		[DoNotCaptureVariables]
		public override string ToString()
		{
		    return string.Format("[{0}].[{1}].[{2}].[{3}]", Server, Database, Schema, Object);
		}

		public override int GetHashCode()
		{
			// Null parts hash as empty strings; ID is truncated to int and Type cast to its
			// integer value before the XOR, covering the same six fields Equals compares.
			return (Server ?? string.Empty).GetHashCode() ^ (Database ?? string.Empty).GetHashCode() ^ (Schema ?? string.Empty).GetHashCode() ^ (Object ?? string.Empty).GetHashCode() ^ ((int)ID) ^ ((int)Type);
		}

		public override bool Equals(object obj)
		{
		    var other = obj as ObjectName;
		    return other != null && Server == other.Server && Database == other.Database && Schema == other.Schema && Object == other.Object && ID == other.ID && Type == other.Type;
		}
	}
}
