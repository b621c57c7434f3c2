/*
 * Gives access to the top of the publishing tree: getRootElements looks up the doc element named
 * "root" in the DataStore and returns its children, and getDocElemCollection returns the element
 * type collection supplied at construction.
 */
using System.Collections.Generic;

namespace Aras.Cmf.Publishing.Core
{
    internal class Tree
    {
        private readonly DataStore _dataStore;
        private readonly DocElementCollection _docElementTypes;

        public Tree(DataStore dataStore,
            DocElementCollection docElementTypes)
        {
            _dataStore = dataStore;
            _docElementTypes = docElementTypes;
        }

        public List<TreeItemModel> getRootElements()
        {
            var rootDocModel = _dataStore.getDocElement("root");
            var rootElementChildren = _dataStore.getDocElementChildren(rootDocModel, true);
            return rootElementChildren;
        }

        public DocElementCollection getDocElemCollection()
        {
            return _docElementTypes;
        }
    }
}
