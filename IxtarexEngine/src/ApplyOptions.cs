using System;
using System.Linq;
using Ixtarex.Templates;

namespace Ixtarex.Engine
{
	[Flags]
	public enum ApplyOptions
	{
		None = 0,
		/// <summary>
		/// Children and components that the template does not have are kept (they are removed
		/// otherwise).
		/// </summary>
		IgnoreOrphanChildren = 1,
		/// <summary>
		/// Only the template's children that are game objects are made when missing; missing
		/// components are not added.
		/// </summary>
		LoadEntityOnlyChildren = 2,
		/// <summary>
		/// List values replace the lists in place rather than being added to them.
		/// </summary>
		OverrideList = 4,
		/// <summary>
		/// Callback members are replaced by the template's.
		/// </summary>
		ReplaceCallbacks = 8,
		/// <summary>
		/// With Children or Components (or both), only the template's child game objects or only
		/// its components are applied; with neither, both are.
		/// </summary>
		Children = 16,
		Components = 32
	}

	public static class TemplateApplyExtensions
	{
		/// <summary>
		/// Sets the template's values on an object made before. On a game object, each child of
		/// the template goes to the component or child game object of the same name, which is made
		/// when missing (see ApplyOptions).
		/// </summary>
		public static void ApplyTo(this TObject template, object target, ApplyOptions options, TemplateContext context = null)
		{
			GameObject gameObject = target as GameObject;
			if (gameObject == null)
			{
				TemplateActivator.ApplyTemplate(template, target, context);
				return;
			}
			context = context ?? gameObject.World?.CreateTemplateContext() ?? new TemplateContext();
			TemplateSystem templates = GameApplication.Instance.GetSystem<TemplateSystem>();
			ComponentAssemblies assemblies = GameApplication.Instance.GetSystem<ComponentAssemblies>();
			foreach (TNode property in template.ExtendedProperties())
			{
				TemplateActivator.ApplyTemplate(new TObject(property.Copy()), gameObject, context);
			}
			bool children = (options & (ApplyOptions.Children | ApplyOptions.Components)) == 0 || (options & ApplyOptions.Children) != 0;
			bool components = (options & (ApplyOptions.Children | ApplyOptions.Components)) == 0 || (options & ApplyOptions.Components) != 0;
			var seenComponents = new System.Collections.Generic.List<Component>();
			var seenChildren = new System.Collections.Generic.List<GameObject>();
			foreach (TObject child in template.ExtendedChildren().OfType<TObject>())
			{
				string name = child.Name.Value;
				string typeName = child.ExtendedType;
				bool isGameObject = string.IsNullOrEmpty(typeName) || typeName == nameof(GameObject);
				if (isGameObject ? !children : !components)
				{
					continue;
				}
				if (isGameObject)
				{
					GameObject existing = gameObject.GetChildByName(name);
					if (existing == null)
					{
						existing = gameObject.AddGameObject(templates.CreateGameObject(child, gameObject.World));
					}
					else
					{
						child.ApplyTo(existing, options, context);
					}
					seenChildren.Add(existing);
					continue;
				}
				Component component = gameObject.Components.FirstOrDefault(x => x.Name == name);
				if (component != null)
				{
					TemplateActivator.ApplyTemplate(child, component, context);
					seenComponents.Add(component);
				}
				else if ((options & ApplyOptions.LoadEntityOnlyChildren) == 0)
				{
					Type type = assemblies.GetComponentType(typeName);
					if (type != null)
					{
						component = (Component)TemplateActivator.CreateInstance(child, type, context);
						component.Name = name;
						gameObject.AddComponent(component);
						seenComponents.Add(component);
					}
				}
			}
			if ((options & ApplyOptions.IgnoreOrphanChildren) == 0)
			{
				foreach (Component orphan in gameObject.Components.Except(seenComponents).Where(x => components).ToList())
				{
					gameObject.RemoveComponent(orphan);
				}
				foreach (GameObject orphan in gameObject.Children.Except(seenChildren).Where(x => children).ToList())
				{
					orphan.Destroy();
				}
			}
		}
	}
}
