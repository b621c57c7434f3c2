/*
 * Serializable value type holding a synonym's schema, name and parent text.
 */
using System;

namespace Teltera.AdHoc.Database {
    [Serializable]
    public struct SynonymItem {
        public string Schema;
        public string Name;
        public string Parent;
    }
}
