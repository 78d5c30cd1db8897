/*
 * Pairs a watched object with its measurement and calculation mode, for use by ReactorUpdate.
 */
namespace IxlaLor
{
    public enum EntModeCalc
    {
        Linear,
        Area,
        Block
    }
    public class TakeOffReactorElem
    {
        public object EntDBObject;
        public object EntMisItem;
        public EntModeCalc ModeCalc;
    }
}
