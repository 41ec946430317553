/*
 * Writes a text file that lists the model instances under the chosen roots for export. Each
 * collada root under any entry in Roots, skipping those in Exclude, is written on its own line.
 * Before each instance come its ancestors from the open root downward, and each ancestor is
 * written only once across the whole run. Child nodes follow their instance as lines prefixed with
 * "+". Fields are separated by "|".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using Ixtarex.Engine;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Game
{
	[Component("Editor/Export Instances")]
	class ExportInstancesComponent : Component
	{
		public List<GameObject> Roots { get; set; }
		public List<GameObject> Exclude { get; set; }
		public ExportInstancesComponent()
		{
			this.Roots = new List<GameObject>();
			this.Exclude = new List<GameObject>();
		}
		/// <summary>
		/// Reverses the parent list, then finds the first Roots entry (in Roots order) that is
		/// among the parents and returns the slice from it to the end. For example, reversed [A, R,
		/// B] with root R gives start 1 and count 2, so [R, B]. Returns nothing if no root is an
		/// ancestor.
		/// </summary>
		IEnumerable<GameObject> GetValidParents(GameObject obj)
		{
			var parents = obj.Parents.Reverse().ToList(); // make a clone of the list
			var openRoot = Roots.FirstOrDefault(x => obj.Parents.IndexOf(x) >= 0);
			if (openRoot != null)
			{
				var start = parents.IndexOf(openRoot);
				var count = parents.Count - start;
				return parents.GetRange(start, count);
			}
			return Enumerable.Empty<GameObject>();
		}
		[Verb("Export Instances")]
		public void ExportInstances()
		{
			var str = "";
			List<GameObject> allParents = new List<GameObject>();
			foreach (var inst in Roots.SelectMany(root => root.AllChildren).Where(x => x.IsColladaRoot()).Where(x => !Exclude.Contains(x)))
			{
				var modelPath = inst.GetDeclaringTemplate().SourceName;
				// Every "bdae" substring in the template's source name becomes "max".
				var meshPath = modelPath.Replace("bdae", "max");
				
				var parents = GetValidParents(inst);
				// Ancestors already written for an earlier instance are skipped, and these lines
				// use "null" in place of a mesh path.
				var newParents = parents.Where(x => !allParents.Contains(x));
				foreach (var parent in newParents)
				{
					str += $"{parent.Path}|null|{parent.WorldPosition}|{parent.WorldRotation}|{parent.AppliedScale}|{parent.Name}\n";
				}
				allParents.AddRange(newParents);
				
				str += $"{inst.Path}|{meshPath}|{inst.WorldPosition}|{inst.WorldRotation}|{inst.AppliedScale}|{inst.Name}\r";
				foreach (var node in inst.AllChildren.Where(x => x.IsColladaNode() && !x.IsColladaRoot()))
				{
					str += $"+{node.Name}|{node.WorldPosition}|{node.WorldRotation}|{node.AppliedScale}\r";
				}
			}
			
			// Overwrites the file beside the current level, with every ".level" substring in its
			// path replaced by ".gmap".
			var path = GameApplication.GetAbsolutePath(World.CurrentLevelPath);
			path = path.Replace(".level", ".gmap");
			StreamWriter sw = new StreamWriter(path, false);
			sw.Write(str);
			sw.Close();
		}
	}
}
