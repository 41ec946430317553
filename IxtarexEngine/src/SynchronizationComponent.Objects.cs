using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	public partial class SynchronizationComponent
	{
		/// <summary>
		/// On a client, gives their network ids to the synchronized objects that the server made:
		/// the one of that name under that parent that the client has too (loaded from the same
		/// level), or else one made from the creation settings (template, name, parent, place,
		/// enabled).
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
				GameObject parent = (settings.Parent?.CanResolve ?? false) ? (GameObject)settings.Parent.Resolve() : (World.LevelComponents ?? World.Root);
				GameObject go = parent.Children.FirstOrDefault(x => x.Name == settings.Name && GetGameObjectNetworkId(x) == -1);
				if (go == null)
				{
					go = string.IsNullOrEmpty(settings.Template)
						? new GameObject()
						: templates.CreateGameObject(TemplateSystem.LoadTemplate(settings.Template), World);
					go.Name = settings.Name;
					go.Enabled = !settings.Disabled;
					parent.AddGameObject(go);
					go.WorldPosition = settings.Position;
					go.WorldRotation = settings.Rotation;
				}
				RegisterObject(go, entry.Key);
			}
		}
	}
}
