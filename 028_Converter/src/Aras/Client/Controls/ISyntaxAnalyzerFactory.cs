/*
 * Makes syntax analyzers from a lexer and a grammar read from a stream.
 */
using System;
using System.IO;

namespace Aras.Client.Controls
{
    public interface ISyntaxAnalyzerFactory
    {
        ISyntaxAnalyzer CreateInstance(ILexicalAnalyzer lexicalAnalyzer, Stream grammar, Type dispatcherType, bool trace);
    }
}
