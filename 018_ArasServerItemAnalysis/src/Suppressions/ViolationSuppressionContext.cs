/*
 * Bundles a violation with the item model and a property bag. Suppression rules use the bag to
 * cache parsed data that other rules checking the same item reuse.
 */
namespace Aras.Server.ItemAnalysis.Suppressions
{
  internal class ViolationSuppressionContext
  {
    public Violation Violation { get; }
    public ItemModel Model { get; }
    public PropertyBag Bag { get; }
    
    public ViolationSuppressionContext(Violation violation, ItemModel model, PropertyBag bag)
    {
      Violation = violation;
      Model = model;
      Bag = bag;
    }
  }
}
