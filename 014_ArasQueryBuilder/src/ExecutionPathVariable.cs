/*
 * Holds an immutable list of path segments that describes where a query step sits in a nested
 * execution, and renders it as a slash-separated path. Adding a segment returns a new instance and
 * leaves the original unchanged, so a parent path can be shared by several children. Paths are
 * compared against callers' patterns by regular expression.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Text.RegularExpressions;

namespace Aras.QueryBuilder
{
    internal class ExecutionPathVariable
    {
        private readonly ImmutableList<string> _executionPath;

        /// <summary>
        /// The sequence is copied into an immutable list, so later changes to the caller's
        /// collection do not affect this path.
        /// </summary>
        public ExecutionPathVariable(System.Collections.Generic.IEnumerable<string> path)
        {
            _executionPath = path.ToImmutableList();
        }

        public ExecutionPathVariable() : this(ImmutableList<string>.Empty)
        {
        }

        public ExecutionPathVariable AddPathSegment(string pathSegment)
        {
            return new ExecutionPathVariable(_executionPath.Add(pathSegment));
        }

        public string GetPath()
        {
            // Segments ["a","b"] give "/a/b"; an empty path gives "/".
            return "/" + String.Join("/", _executionPath);
        }

        /// <summary>
        /// The argument is used as a regular expression anchored at both ends, so "/a/.*" matches
        /// "/a/b". A null or empty pattern matches any path.
        /// </summary>
        public bool IsEquals(string path)
        {
            if (string.IsNullOrEmpty(path))
                return true;
            return Regex.IsMatch(GetPath(), "^" + path + "$");
        }

        #region Overrides of Object

        public override string ToString()
        {
            return GetPath();
        }

        #endregion


        /// <summary>
        /// The level is the number of segments: 0 for "/", 2 for "/a/b".
        /// </summary>
        public int GetCurrentLevel()
        {
            return _executionPath.Count;
        }

        public System.Collections.Generic.IEnumerable<string> GetPathSegments()
        {
            return _executionPath;
        }
    }
}
