/*
 * Pairs a material id with an amount, read from a dictionary under "iid" and "am" or passed in
 * directly; both fields stay fixed after construction.
 */
namespace game.data
{
    public class MaterialItemData
    {
        public readonly int materialId;

        public readonly int amount;

        public MaterialItemData(System.Collections.Generic.Dictionary<string, object> data)
        {
            this.materialId = (int)data["iid"];
            this.amount = (int)data["am"];
        }

        public MaterialItemData(int materialId, int amount)
        {
            this.materialId = materialId;
            this.amount = amount;
        }
    }
}
