namespace JALVANEX_Store
{
    /// <summary>
    /// A component on a store item's GameObject that gives the player what was bought. The item
    /// calls it on each of its responders once a purchase has completed.
    /// </summary>
    public interface IRRGStoreItemResponder
    {
        void JALVANEXBuySuccess();
    }
}
