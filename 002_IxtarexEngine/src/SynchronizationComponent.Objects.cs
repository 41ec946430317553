using System.Collections;
using System.Collections.Generic;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public partial class SynchronizationComponent
	{
		/// <summary>
		/// On a client, makes the synchronized objects that the server made and the client lacks,
		/// from their creation settings (template, name, parent, place, enabled), and gives them
		/// their network ids.
		/// </summary>
		private void AddNewObjects(IList newItems)
		{
			TemplateSystem templates = GameApplication.Instance.GetSystem<TemplateSystem>();
			foreach (KeyValuePair<int, GameObjectCreationSettings> entry in newItems)
			{
				if (GetGameObjectByNetworkId(entry.Key) != null)
				{
					continue;
				}
				GameObjectCreationSettings settings = entry.Value;
				GameObject go = string.IsNullOrEmpty(settings.Template)
					? new GameObject()
					: templates.CreateGameObject(TemplateSystem.LoadTemplate(settings.Template), World);
				go.Name = settings.Name;
				go.Enabled = !settings.Disabled;
				GameObject parent = (settings.Parent?.CanResolve ?? false) ? (GameObject)settings.Parent.Resolve() : (World.LevelComponents ?? World.Root);
				parent.AddGameObject(go);
				go.WorldPosition = settings.Position;
				go.WorldRotation = settings.Rotation;
				RegisterObject(go, entry.Key);
			}
		}
	}
}
