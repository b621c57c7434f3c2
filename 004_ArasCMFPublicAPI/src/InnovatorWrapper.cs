/*
 * Wraps an IOM Innovator behind IInnovatorContext and passes calls through to it. Items created
 * with a type strip the isNew and isTemp attributes before they are returned, while the
 * parameterless newItem and applyAML pass through unchanged.
 */
namespace Aras.CMF.PublicAPI
{
    using Aras.IOM;

    internal class InnovatorWrapper : IInnovatorContext
    {
        private Innovator innovator;

        public InnovatorWrapper(Innovator innovator)
        {
            this.innovator = innovator;
        }

        public Item newItem()
        {
            return this.innovator.newItem();
        }

        public Item newItem(string itemTypeName, string action)
        {
            Item item = this.innovator.newItem(itemTypeName, action);
            RemoveUnnecessaryAttributes(item);
            return item;
        }

        /// <summary>
        /// Both typed newItem overloads call this, so their items carry neither attribute when
        /// built into requests.
        /// </summary>
        private static void RemoveUnnecessaryAttributes(Item sourceItem)
        {
            sourceItem.removeAttribute("isNew");
            sourceItem.removeAttribute("isTemp");
        }

        public Item newItem(string elementType)
        {
            Item item = this.innovator.newItem(elementType);
            RemoveUnnecessaryAttributes(item);
            return item;
        }

        public Item applyAML(string amlString)
        {
            return this.innovator.applyAML(amlString);
        }
    }
}
