namespace Ixtarex.Engine
{
	/// <summary>
	/// A component whose data an editor tool bakes into a file that the game loads instead.
	/// </summary>
	public interface IBakeable
	{
		void Bake();
	}

	public static class BakeableExtension
	{
		/// <summary>
		/// The data path (without extension) of a baked file of that name: in the "Baked" folder.
		/// </summary>
		public static string GetBakedDataPath(this IBakeable bakeable, string name)
		{
			return "Baked/" + name;
		}
	}
}
