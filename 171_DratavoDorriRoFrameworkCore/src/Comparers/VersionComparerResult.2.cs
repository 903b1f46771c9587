namespace Dratavo.DorriRo.Framework.Core.Comparers
{
	/// <summary>
	/// Result returned by the <see cref="VersionComparer"/> class.
	/// </summary>
	public enum VersionComparerResult
	{
		/// <summary>
		/// The versions are equal.
		/// </summary>
		Equals = 0, 
		
		/// <summary>
		/// The first part of version is greater than the second part of a version.
		/// </summary>
		Greater = 1, 

		/// <summary>
		/// The first part of version is lesser than the second part of a verions.
		/// </summary>
		Lesser = 2
	}
}
