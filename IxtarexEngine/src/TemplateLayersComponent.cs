using System.Collections.Generic;
using Ixtarex.Util;
using Ixtarex.Templates;
using Ixtarex.Collections;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Component to define additional layers in a game
	/// </summary>
	[ Component("Game Definition/Template Layers Definition", true) ]
	[ KeepInHeadlessMode(true) ]
	public class TemplateLayersComponent : Component
	{
		/// <summary>
		/// List of layer names
		/// </summary>
		public List<string> AdditionalLayerNames { get; set; } = new List<string>();
    }
}
