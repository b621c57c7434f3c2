using System.Collections.Generic;

namespace Aras.Client.Controls
{
    /// <summary>
    /// A reduced grammar rule: its number in the grammar and the symbols it reduced, left to right.
    /// </summary>
    public class Rule
    {
        private int state;
        private IList<Token> chain;

        public Rule(int state, IList<Token> chain)
        {
            this.state = state;
            this.chain = chain;
        }

        public int State
        {
            get { return state; }
        }

        public IList<Token> Chain
        {
            get { return chain; }
        }
    }
}
