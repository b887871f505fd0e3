using System.Collections.Generic;

namespace game.net.api
{
	/// <summary>
	/// The workbenches that make weapons.
	/// </summary>
	public class Smithy
	{
		private const string kName = "Smithy";

		private readonly WebAPI api_;

		public Smithy(WebAPI api)
		{
			api_ = api;
		}

		public Dictionary<string, object> result(string method)
		{
			return api_.resultOf(kName, method);
		}

		public void getList()
		{
			api_.add(kName, "getList", new Dictionary<string, object>());
		}

		/// <summary>
		/// Starts a weapon on slot from amount of base material materialId and the counts of the
		/// mineral, creature and magic materials.
		/// </summary>
		public void build(int slot, int materialId, int amount, int mineral, int creature, int magic)
		{
			api_.add(kName, "build", new Dictionary<string, object> {
				{ "slot", slot },
				{ "materialId", materialId },
				{ "amount", amount },
				{ "mineral", mineral },
				{ "creature", creature },
				{ "magic", magic },
			});
		}

		public void cancel(int slot)
		{
			api_.add(kName, "cancel", new Dictionary<string, object> { { "slot", slot } });
		}

		/// <summary>
		/// Takes the finished weapon off slot.
		/// </summary>
		public void terminate(int slot)
		{
			api_.add(kName, "terminate", new Dictionary<string, object> { { "slot", slot } });
		}

		/// <summary>
		/// Finishes the work on slot at once.
		/// </summary>
		public void terminateForce(int slot)
		{
			api_.add(kName, "terminateForce", new Dictionary<string, object> { { "slot", slot } });
		}

		/// <summary>
		/// Opens workbench slot.
		/// </summary>
		public void extend(int slot)
		{
			api_.add(kName, "extend", new Dictionary<string, object> { { "slot", slot } });
		}
	}
}
