using System.Collections.Generic;
using System.Linq;

namespace ZalriLio.SharedSSMS.ObjectExplorer.Names
{
    /// <summary>
    /// The paths from a server's Object Explorer node down to a name's node, as the invariant names of the nodes
    /// on the way (the names Object Explorer gives its nodes in every language). System folders (System Databases,
    /// System Tables, ...) are left out: the node selector looks inside them. A null step stands for any node,
    /// such as the unknown table a trigger or constraint hangs under.
    /// </summary>
    internal static class InvariantNamePaths
    {
        /// <summary>
        /// The paths a name's node may have, likeliest first: a database, or an object in its type's folder.
        /// </summary>
        internal static IEnumerable<IList<string>> Of(IName name)
        {
            var objectName = name as ObjectName;
            if (objectName == null)
            {
                yield return Path(name);
                yield break;
            }

            // Schema-scoped objects are named schema.name; triggers and constraints by their name alone.
            string qualified = objectName.Schema + "." + objectName.Object;
            switch (objectName.Type)
            {
                case SysObjectType.UserTable:
                case SysObjectType.SystemTable:
                    yield return Path(name, "UserTables", qualified);
                    break;
                case SysObjectType.View:
                    yield return Path(name, "Views", qualified);
                    break;
                case SysObjectType.Synonym:
                    yield return Path(name, "Synonyms", qualified);
                    break;
                case SysObjectType.StoredProcedure:
                case SysObjectType.ExtendedStoredProcedure:
                    yield return Path(name, "UserProgrammability", "StoredProcedures", qualified);
                    break;
                case SysObjectType.ScalarFunction:
                case SysObjectType.Aggregate:
                    yield return Path(name, "UserProgrammability", "UsrDbFunctions", "Scalar-valuedFunctions", qualified);
                    break;
                case SysObjectType.TableValuedFunction:
                    yield return Path(name, "UserProgrammability", "UsrDbFunctions", "Table-valuedFunctions", qualified);
                    break;
                case SysObjectType.TableType:
                    yield return Path(name, "UserProgrammability", "Types", "UserDefinedTableTypes", qualified);
                    break;
                case SysObjectType.Rule:
                    yield return Path(name, "UserProgrammability", "Rules", qualified);
                    break;
                case SysObjectType.PlanGuide:
                    yield return Path(name, "UserProgrammability", "PlanGuides", qualified);
                    break;
                // A trigger hangs under its table or view; one with neither is a database trigger.
                case SysObjectType.Trigger:
                    yield return Path(name, "UserTables", null, "Triggers", objectName.Object);
                    yield return Path(name, "Views", null, "Triggers", objectName.Object);
                    yield return Path(name, "UserProgrammability", "DatabaseTriggers", objectName.Object);
                    break;
                // A default with no table is a standalone default object.
                case SysObjectType.DefaultConstraint:
                    yield return Path(name, "UserTables", null, "Constraints", objectName.Object);
                    yield return Path(name, "UserProgrammability", "Defaults", qualified);
                    break;
                case SysObjectType.CheckConstraint:
                case SysObjectType.ForeignKeyConstraint:
                case SysObjectType.PrimaryKeyConstraint:
                case SysObjectType.UniqueConstraint:
                    yield return Path(name, "UserTables", null, "Constraints", objectName.Object);
                    break;
                // Other types have no folder of their own: they sit directly under the database.
                default:
                    yield return Path(name, qualified);
                    break;
            }
        }

        private static IList<string> Path(IName name, params string[] belowDatabase)
        {
            return new[] { "Databases", name.Database }.Concat(belowDatabase).ToList();
        }
    }
}
