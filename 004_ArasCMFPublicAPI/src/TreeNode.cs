namespace Aras.CMF.PublicAPI
{
    using System.Collections.Generic;

    /// <summary>
    /// An element in the tree of elements that meet a request's property conditions: its reference
    /// id, its element type and the matching elements below it.
    /// </summary>
    internal class TreeNode
    {
        public TreeNode()
        {
            this.Children = new List<TreeNode>();
        }

        public TreeNode(string id, string type) : this()
        {
            this.Id = id;
            this.Type = type;
        }

        public string Id { get; }

        public string Type { get; }

        public List<TreeNode> Children { get; set; }
    }
}
