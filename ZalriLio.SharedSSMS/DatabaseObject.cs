/*
 * Plain mutable record naming a database object by schema, name and object type.
 */
using ZalriLio.SharedSSMS.Interface;

namespace ZalriLio.SharedSSMS
{
	public class DatabaseObject : IDatabaseObject
	{
		public string Schema { get; set; }

		public string Name { get; set; }

		public ObjectType Type { get; set; }
	}
}
