/*
 * Serializable Fusion synonym record with schema, name and parent text.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Teltera.Fusion
{
    [Serializable]
    public struct SynonymItem {
        public string Schema;
        public string Name;
        public string Parent;
    }
}
