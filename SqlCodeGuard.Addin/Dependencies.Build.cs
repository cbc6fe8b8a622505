using System;
using System.Collections.Generic;
using System.Drawing;
using SqlCodeGuard.Core;
using SqlCodeGuard.Core.Database;

namespace SqlCodeGuard.Addin
{
    public partial class Dependencies
    {
        /// <summary>
        /// Builds the tree from a dependency analysis (called on a pool thread): the groups with the
        /// database's objects, then each object's referenced-by and change nodes and the outer objects
        /// it references; the object asked for, if any, is selected, and the status is Ready again.
        /// </summary>
        internal void BuildDependences(DependenciesObjectInfo dependence)
        {
            FakeObjects.Clear();
            RefreshTree();
            foreach (DatabaseObject databaseObject in new List<DatabaseObject>(dependence.Database.Objects.Values))
            {
                UpdateObject(databaseObject);
            }
            if (dependence.Object != null)
            {
                Invoke(new Action<string>(SelectInTreeView), dependence.Object.Name.ThreePartName);
            }
            SetStatus("Ready", SystemColors.ControlText);
        }
    }
}
