using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixtarex.Engine
{
	/// <summary>
	/// A texture read from a data file. Live textures are listed by file, so that a changed file
	/// (AutoMake) reloads them.
	/// </summary>
	public abstract class Texture
	{
		private static readonly List<WeakReference<Texture>> live = new List<WeakReference<Texture>>();

		protected Texture(string fileName)
		{
			FileName = fileName;
			lock (live)
			{
				live.Add(new WeakReference<Texture>(this));
			}
		}

		/// <summary>
		/// The data file, relative to the data path.
		/// </summary>
		public string FileName { get; private set; }

		protected abstract void Reload();

		/// <summary>
		/// Reloads the live textures read from that file.
		/// </summary>
		public static void OnDataChanged(string filePath)
		{
			List<Texture> changed = new List<Texture>();
			lock (live)
			{
				live.RemoveAll(x => !x.TryGetTarget(out _));
				foreach (WeakReference<Texture> reference in live)
				{
					if (reference.TryGetTarget(out Texture texture) && string.Equals(texture.FileName, filePath, StringComparison.OrdinalIgnoreCase))
					{
						changed.Add(texture);
					}
				}
			}
			changed.ForEach(x => x.Reload());
		}
	}
}
