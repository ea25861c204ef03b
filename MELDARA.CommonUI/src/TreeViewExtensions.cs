using System.Collections.Generic;
using System.Windows.Forms;

namespace MELDARA.CommonUI
{
    public static class TreeViewExtensions
    {
        /// <summary>
        /// Every node of the tree, depth first, each node before its children.
        /// </summary>
        public static IEnumerable<TreeNode> FlattenTree(this TreeView tv)
        {
            return flatten(tv.Nodes);
        }

        private static IEnumerable<TreeNode> flatten(TreeNodeCollection nodes)
        {
            foreach (TreeNode n in nodes)
            {
                yield return n;
                foreach (TreeNode c in flatten(n.Nodes))
                    yield return c;
            }
        }
    }
}
