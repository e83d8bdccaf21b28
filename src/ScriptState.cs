/*
 * Plain mutable holder for three strings: unit family, qualified name and base type, with no
 * validation, so each may be null.
 */
namespace Telbezo.Palplus.SampleLibrary
{
	public class ScriptState
	{
		#region Fields
		string unitFamily;
		string qualifiedName;
		string baseType;
		#endregion

		#region Properties
		public string UnitFamily
		{
			get { return unitFamily; }
			set { unitFamily = value; }
		}

		public string QualifiedName
		{
			get { return qualifiedName; }
			set { qualifiedName = value; }
		}

		public string BaseType
		{
			get { return baseType; }
			set { baseType = value; }
		}
		#endregion
	}
}
