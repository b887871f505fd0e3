/*
 * Groups three item.Content collections that share this one ItemSaveData store. Each is created
 * with this instance and its own tag, "i", "m" or "p", and is reached through the item, material
 * and present getters.
 */
using game.common;

namespace game.save
{
public sealed class ItemSaveData : Data<ItemSaveData>
{
	private const string kFileName = "res/5";

	public ItemSaveData() : base(kFileName) {
		// The Content constructor receives both the owner and the tag, so each collection must get
		// a distinct tag here.
		this.item_     = new global::game.save.item.Content<ItemSaveData>(this, "i");
		this.material_ = new global::game.save.item.Content<ItemSaveData>(this, "m");
		this.present_  = new global::game.save.item.Content<ItemSaveData>(this, "p");
	}

	public global::game.save.item.Content<ItemSaveData> item {
		get { return this.item_; }
	}

	public global::game.save.item.Content<ItemSaveData> material {
		get { return this.material_; }
	}

	public global::game.save.item.Content<ItemSaveData> present {
		get { return this.present_; }
	}

                    /// <summary>
                    /// These fields are assigned only in the constructor, so the getters return the
                    /// same three instances for the life of this object.
                    /// </summary>
                    global::game.save.item.Content<ItemSaveData> item_;
                    global::game.save.item.Content<ItemSaveData> material_;
                    global::game.save.item.Content<ItemSaveData> present_;
}
}
