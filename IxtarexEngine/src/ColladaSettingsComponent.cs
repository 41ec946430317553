using System.Collections.Generic;
using System.Linq;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	/// <summary>
	/// The game's rules for reading Collada files into templates, held by the game definition:
	/// a node whose name has one of the keys of ComponentsByToken as a whole underscore-separated
	/// token ("door_trigger_01" has "trigger") gets a component of the type named by its value.
	/// </summary>
	[Component("Settings/Collada Settings", false)]
	public class ColladaSettingsComponent : Component
	{
		public Dictionary<string, string> ComponentsByToken { get; set; } = new Dictionary<string, string>();

		public void ProcessNode(TObject obj, ColladaDatabaseNode node)
		{
			foreach (string token in node.Name.Split('_').Distinct())
			{
				if (ComponentsByToken.TryGetValue(token, out string typeName))
				{
					obj.Add(new TObject { DeclaredType = typeName, Name = new TName(token, TNameType.Quoted) }, true);
				}
			}
		}
	}
}
