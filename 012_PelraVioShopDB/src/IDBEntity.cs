/*
 * Declares the string identifier and deleted flag shared by stored entities.
 */
#region
#endregion

namespace PelraVio.Shop.DB{
	public interface IDBEntity{
		string ID { get; set; }
		bool Deleted { get; set; }
	}
}
