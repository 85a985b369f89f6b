/*
 * Holds one name and numeric id parsed from a plug's enum list.
 */
namespace SynthEditCli
{
	public class EnumValue {
		private string Name_;

		private int Id_;

		public object MenuOwner;


		public string Name {
			get {return Name_;}

			set {Name_ = value;}
		}

		public int Id {
			get {return Id_;}

			set {Id_ = value;}
		}
	}
}
