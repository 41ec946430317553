using System;
using System.Collections.Generic;
using Ixtarex.Aspects;
using Ixtarex.Templates;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Engine component that allows the user to add a bloom (image glow effect) post process screen effect to the current scene.
	/// </summary>
	[Component("Graphics/Post Process/Bloom", false)]
	[KeepInHeadlessMode(false)]
	public class BloomComponent : Component
    {
		/// <summary>
		/// This static setting disables newly created components only; components that already
		/// exist are not affected.
		/// </summary>
		public static bool Enable { get; set; } = true;
		[TemplateIgnore(true)]
		public bool Advanced { get; set; } = false;
		public float Intensity { get; set; } = 0.5f;
		public float Threshold { get; set; } = 0.2f;
		public float Clamp { get; set; } = 15000f;
		[VisibleIf("Advanced")]
		public float Sigma { get; set; } = 1.0f;
		[VisibleIf("Advanced")]
		public float SigmaScale { get; set; } = 1.3f;
		[VisibleIf("Advanced")]
		public BloomSampling Sampling { get; set; } = BloomSampling.DualLinearAuto;
		[VisibleIf("Advanced")]
		[System.ComponentModel.Browsable(true)]
		public float TailLoss { get; private set; }

		/// <summary>
		/// One Bloom per view, so each view keeps its own render targets and sizes.
		/// </summary>
		private Dictionary<IntPtr, Bloom> blooms = new Dictionary<IntPtr, Bloom>(MoreRuntime.IntPtrEqualityComparer);

		protected override void OnCreate()
		{
			if (!Enable)
			{
				Enabled = false;
			}
		}

		protected override void OnDestroy()
		{
			foreach (var bloom in blooms)
				bloom.Value.Dispose();
			blooms.Clear();
		}

		/// <summary>
		/// Updates the bloom effect by taking a source texture (with the original image), the information about the current rendering pass (camera, lighting, transform, etc.), which contains
		/// the target texture to which the rendering should be applied.
		/// </summary>
		/// <param name="source">The source texture with the unprocessed original image.</param>
		/// <param name="renderInfo">The information about the current render pass, including the destination target.</param>
		public void UpdateBloom(RenderTarget source, RenderInfo renderInfo)
		{
			// Get found or create new Bloom instance for the current view
			var bloom = GetBloom(renderInfo);

			// Set necessary properties and update the implementation
			bloom.Threshold = Threshold;
			// These setters rebuild kernels only when a value changes, so assigning them every
			// frame stays cheap, except Sampling, whose setter rebuilds kernels on every
			// assignment.
			bloom.Sigma = Sigma;
			bloom.SigmaScale = SigmaScale;
			bloom.Sampling = Sampling;
			bloom.Update(source, renderInfo);

			// Update current tail loss (error) in all calculations
			TailLoss = bloom.TailLoss;
			// Clamp is applied after Update, so a changed value takes effect one frame later.
			bloom.Clamp = Clamp;
		}

		public IEnumerable<Texture> GetBloomTextures(RenderInfo renderInfo)
		{
			return GetBloom(renderInfo).GetBloomTextures();
		}

		public Bloom GetBloom(RenderInfo renderInfo)
		{
			Bloom bloom;

			// A Bloom is created on first request for a view and lives until OnDestroy disposes
			// it.
			if (!blooms.TryGetValue(renderInfo.ViewId, out bloom))
				blooms[renderInfo.ViewId] = bloom = new Bloom();

			return bloom;
		}
	}
}
