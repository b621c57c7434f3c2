/*
 * Turns a grammar into per-state shift and reduce tables and runs texts through them. The
 * constructor prepends a start production, computes FIRST sets, then enumerates item sets
 * breadth-first, and a conflicting grammar makes it throw. Parse lexes the text, appends an end
 * token and drives a state stack and a symbol stack from the tables. It hands each reduction to
 * the dispatcher, inner rules before the rules that contain them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Aras.Client.Controls
{
    /// <summary>
    /// Canonical LR(1) parser. The tables are built once from the productions; Parse keeps its state
    /// in locals, so one instance serves concurrent calls.
    /// </summary>
    internal class SyntaxAnalyzer : ISyntaxAnalyzer
    {
        /// <summary>
        /// Number is the grammar's own rule number and goes into Rule.State; the tables store the
        /// production's index in productions instead.
        /// </summary>
        internal class Production
        {
            public int Number;
            public string Left;
            public string[] Right;

            public Production(int number, string left, string[] right)
            {
                Number = number;
                Left = left;
                Right = right;
            }
        }

        /// <summary>
        /// This is the lookahead of the start item and the kind of the token Parse appends, so
        /// acceptance can happen only at the end of the input.
        /// </summary>
        private const string End = "$end";

        private ILexicalAnalyzer lexer;
        private Type dispatcherType;
        private bool trace;
        private List<Production> productions = new List<Production>();
        /// <summary>
        /// Every left-hand symbol is a key, so the keys also decide what is a nonterminal: a symbol
        /// never on a left side counts as a terminal.
        /// </summary>
        private Dictionary<string, HashSet<string>> first = new Dictionary<string, HashSet<string>>();
        private List<Dictionary<string, int>> shifts = new List<Dictionary<string, int>>();
        /// <summary>
        /// Per state, each lookahead kind maps to the index in productions to reduce by; index 0
        /// means accept.
        /// </summary>
        private List<Dictionary<string, int>> reduces = new List<Dictionary<string, int>>();

        public SyntaxAnalyzer(ILexicalAnalyzer lexer, List<Production> grammar, Type dispatcherType, bool trace)
        {
            this.lexer = lexer;
            this.dispatcherType = dispatcherType;
            this.trace = trace;
            // Production 0 is the added start rule; reducing it accepts.
            productions.Add(new Production(-1, "$accept", new string[] { grammar[0].Left }));
            productions.AddRange(grammar);
            BuildFirstSets();
            BuildTables();
        }

        private bool IsNonterminal(string symbol)
        {
            return first.ContainsKey(symbol);
        }

        private void BuildFirstSets()
        {
            foreach (Production p in productions)
            {
                first[p.Left] = new HashSet<string>();
            }
            bool changed = true;
            // Repeats until a full pass adds nothing; for $accept -> E, E -> T + E, T -> n, pass
            // one gives FIRST(T) = {n}, pass two adds n to FIRST(E), pass three adds it to
            // FIRST($accept), and pass four stops.
            while (changed)
            {
                changed = false;
                foreach (Production p in productions)
                {
                    // Only the first right-hand symbol is read, which holds only while every
                    // production has at least one symbol on its right.
                    string symbol = p.Right[0];
                    // ToList copies the set so that a left-recursive production, where symbol
                    // equals p.Left, does not add to the set being enumerated.
                    IEnumerable<string> add = IsNonterminal(symbol) ? first[symbol].ToList() : new List<string> { symbol };
                    foreach (string terminal in add)
                    {
                        changed |= first[p.Left].Add(terminal);
                    }
                }
            }
        }

        // An item is (production, dot position, lookahead).
        private HashSet<Tuple<int, int, string>> Closure(IEnumerable<Tuple<int, int, string>> items)
        {
            HashSet<Tuple<int, int, string>> set = new HashSet<Tuple<int, int, string>>(items);
            Queue<Tuple<int, int, string>> work = new Queue<Tuple<int, int, string>>(set);
            while (work.Count > 0)
            {
                Tuple<int, int, string> item = work.Dequeue();
                string[] right = productions[item.Item1].Right;
                if (item.Item2 >= right.Length || !IsNonterminal(right[item.Item2]))
                {
                    continue;
                }
                IEnumerable<string> lookaheads;
                // New items get FIRST of the symbol after the nonterminal as lookaheads, or the
                // item's own lookahead when the nonterminal is last; with no empty productions,
                // that one symbol decides.
                if (item.Item2 + 1 < right.Length)
                {
                    string next = right[item.Item2 + 1];
                    lookaheads = IsNonterminal(next) ? (IEnumerable<string>)first[next] : new string[] { next };
                }
                else
                {
                    lookaheads = new string[] { item.Item3 };
                }
                for (int p = 0; p < productions.Count; p++)
                {
                    if (productions[p].Left != right[item.Item2])
                    {
                        continue;
                    }
                    foreach (string lookahead in lookaheads)
                    {
                        Tuple<int, int, string> added = Tuple.Create(p, 0, lookahead);
                        if (set.Add(added))
                        {
                            work.Enqueue(added);
                        }
                    }
                }
            }
            return set;
        }

        /// <summary>
        /// Sorting makes equal sets give equal keys whatever their hash order; for example, items
        /// (1,0,$end) and (0,0,$end) give "0,0,$end;1,0,$end", and states are merged by this key.
        /// </summary>
        private static string Key(HashSet<Tuple<int, int, string>> set)
        {
            return string.Join(";", set.Select(i => i.Item1 + "," + i.Item2 + "," + i.Item3).OrderBy(s => s, StringComparer.Ordinal));
        }

        private void BuildTables()
        {
            List<HashSet<Tuple<int, int, string>>> states = new List<HashSet<Tuple<int, int, string>>>();
            Dictionary<string, int> index = new Dictionary<string, int>();
            HashSet<Tuple<int, int, string>> start = Closure(new[] { Tuple.Create(0, 0, End) });
            states.Add(start);
            index[Key(start)] = 0;
            // The loop runs until no new state appears, because states grows inside it; state 0 is
            // the closure of $accept -> . start with lookahead $end.
            for (int s = 0; s < states.Count; s++)
            {
                shifts.Add(new Dictionary<string, int>());
                reduces.Add(new Dictionary<string, int>());
                foreach (IGrouping<string, Tuple<int, int, string>> group in states[s]
                    .Where(i => i.Item2 < productions[i.Item1].Right.Length)
                    .GroupBy(i => productions[i.Item1].Right[i.Item2]))
                {
                    HashSet<Tuple<int, int, string>> target = Closure(group.Select(i => Tuple.Create(i.Item1, i.Item2 + 1, i.Item3)));
                    string key = Key(target);
                    int t;
                    if (!index.TryGetValue(key, out t))
                    {
                        t = states.Count;
                        states.Add(target);
                        index[key] = t;
                    }
                    shifts[s][group.Key] = t;
                }
                foreach (Tuple<int, int, string> item in states[s].Where(i => i.Item2 == productions[i.Item1].Right.Length))
                {
                    int other;
                    // A lookahead that also shifts, or that already reduces by another production,
                    // cannot be held by the tables, so construction fails.
                    if (shifts[s].ContainsKey(item.Item3) || (reduces[s].TryGetValue(item.Item3, out other) && other != item.Item1))
                    {
                        throw new InvalidOperationException("Grammar conflict on " + item.Item3 + " at rule of " + productions[item.Item1].Left);
                    }
                    reduces[s][item.Item3] = item.Item1;
                }
            }
        }

        public bool Parse(IOnReduceDispatcher dispatcher, string chain)
        {
            if (dispatcherType != null && !dispatcherType.IsInstanceOfType(dispatcher))
            {
                throw new ArgumentException("The dispatcher is not a " + dispatcherType.Name, "dispatcher");
            }
            List<Token> tokens;
            // A lexer may reuse its token list between calls, and one lexer may serve several analyzers.
            lock (lexer)
            {
                List<Token> analyzed = lexer.Analyze(chain);
                if (analyzed == null)
                {
                    return false;
                }
                tokens = new List<Token>(analyzed);
            }
            // The end token is added to the copy, not to the lexer's list, and its kind $end is
            // what lets the final reduce by production 0 happen.
            tokens.Add(new Token(End, string.Empty));

            Stack<int> states = new Stack<int>();
            Stack<Token> symbols = new Stack<Token>();
            states.Push(0);
            int position = 0;
            while (true)
            {
                Token lookahead = tokens[position];
                int next;
                if (shifts[states.Peek()].TryGetValue(lookahead.Kind, out next))
                {
                    states.Push(next);
                    symbols.Push(lookahead);
                    position++;
                    continue;
                }
                int p;
                if (!reduces[states.Peek()].TryGetValue(lookahead.Kind, out p))
                {
                    // Neither shift nor reduce fits this token, so the text does not parse; any
                    // reductions already dispatched stay dispatched.
                    return false;
                }
                if (p == 0)
                {
                    return true;
                }
                Production production = productions[p];
                Token[] reduced = new Token[production.Right.Length];
                // One state and one symbol are popped per right-hand symbol, filling the array
                // from the back so that reduced reads left to right.
                for (int i = reduced.Length - 1; i >= 0; i--)
                {
                    reduced[i] = symbols.Pop();
                    states.Pop();
                }
                if (trace)
                {
                    Trace.WriteLine("reduce " + production.Number + ": " + production.Left + " -> " + string.Join(" ", production.Right));
                }
                dispatcher.DispatchReducedRule(new Rule(production.Number, reduced));
                // The nonterminal is pushed with empty text, so a later Rule's chain shows only
                // its kind, not the text it covered.
                symbols.Push(new Token(production.Left, string.Empty));
                // This is the goto step. For rules 1: E -> E + n and 2: E -> n on tokens n + n,
                // Parse shifts n, reduces 2 with [n], goes to E, shifts + and n, reduces 1 with
                // [E, +, n], then on $end reduces 0 and returns true.
                states.Push(shifts[states.Peek()][production.Left]);
            }
        }
    }
}
