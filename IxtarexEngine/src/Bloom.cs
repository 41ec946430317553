using System;
using System.Linq;
using System.Collections.Generic;
using Ixtarex.Util;

namespace Ixtarex.Engine
{
	/// <summary>
	/// Class that contains the implementation for a bloom filter as a screen effect.
	/// </summary>
	public class Bloom
	{
		private float tailLoss;
		public float Intensity { get; set; } = 1f;
		public float Threshold { get; set; } = 0.2f;
		public float Clamp { get; set; } = 15000f;
		public bool Enabled { get; set; } = true;
		private float sigma = 3f;
		private float sigmaScale = 1f;
		private BloomSampling sampling = BloomSampling.DualLinear5;
		private int blurCount = 3;
		private int downscaleFactor = 2;
		private int brightPassDownscaleFactor = 2;
		private Material brightPassMaterial,
			downscaleMaterial,
			blurHMaterial,
			blurVMaterial;
		private RenderTarget brightPassTarget;
		private List<RenderTarget> bloomBlurTargets0, bloomBlurTargets1;
		private LinearGaussianKernel[] kernels;
		private Dictionary<IntPtr, int> previousSourceWidth, previousSourceHeight;
		private int lastKernelSampleCount = -1;
		private List<string> WeightParamStr = new List<string>(),
			OffsetParamStr = new List<string>();

		/// <summary>
		/// Constructor for the Bloom class.
		/// </summary>
		public Bloom()
		{
			// Sizes are keyed by view handle so each view's last source size is remembered.
			previousSourceWidth = new Dictionary<IntPtr, int>(MoreRuntime.IntPtrEqualityComparer);
			previousSourceHeight = new Dictionary<IntPtr, int>(MoreRuntime.IntPtrEqualityComparer);
			UpdateMaterials();
			UpdateKernels();
		}

		/// <summary>
		/// Reloads the bloom materials. Subscribes each material to the material_DataChanged method
		/// </summary>
		public void UpdateMaterials()
		{
			// Old materials are released first, which also unsubscribes their handlers so a reload
			// does not stack subscriptions.
			ReleaseMaterials();
			lastKernelSampleCount = -1;

			downscaleMaterial = Material.FromFile("PostProcess/Downscale.bdae", "Downscale");
			brightPassMaterial = Material.FromFile("PostProcess/Bloom.bdae", "BrightPass");
			blurHMaterial = Material.FromFile("PostProcess/Blur.bdae", "Horizontal5");
			blurVMaterial = Material.FromFile("PostProcess/Blur.bdae", "Vertical5");

			downscaleMaterial.DataChanged += material_DataChanged;
			brightPassMaterial.DataChanged += material_DataChanged;
			blurHMaterial.DataChanged += material_DataChanged;
			blurVMaterial.DataChanged += material_DataChanged;
		}

		/// <summary>
		/// Called when the data of a Bloom material changes, to reload them.
		/// </summary>
		private void material_DataChanged()
		{
			// Any change to one material reloads all four, and the blur technique is set again on
			// the next Update.
			UpdateMaterials();
		}

		/// <summary>
		/// Returns wether bloom materials are valid.
		/// </summary>
		public bool ValidMaterials
		{
			get { return downscaleMaterial != null && brightPassMaterial != null && blurHMaterial != null && blurVMaterial != null; }
		}

		/// <summary>
		/// Method used to process a source texture applying a bloom filter that will be rendered at a custom target. 
		/// </summary>
		/// <param name="source">The source texture with the unprocessed original image.</param>
		/// <param name="renderInfo">The information about the current render pass, including the destination target.</param>
		public void Update(RenderTarget source, RenderInfo renderInfo)
		{
			UpdateRenderTargets(source, renderInfo);

			CorrectUv(brightPassMaterial, source.ColorTexture, brightPassTarget.ColorTexture, true);

			brightPassMaterial.GetParameter("bloomThreshold").SetValue(Threshold);
			brightPassMaterial.GetParameter("bloomClamp").SetValue(Clamp);
			brightPassTarget.BlitTexture(source.ColorTexture, brightPassMaterial, BlitTextureOptions.None);

			RenderTarget last = brightPassTarget;
			for (int i = 0; i < blurCount; i++)
			{
				LinearGaussianKernel kernel = kernels[i];

				ApplyKernelParameters(blurHMaterial, kernel);
				ApplyKernelParameters(blurVMaterial, kernel);

				// The technique name must match the tap count written by ApplyKernelParameters.
				// lastKernelSampleCount is reset to -1 on material reload so the technique is set
				// again.
				if (lastKernelSampleCount != kernel.SampleCount)
				{
					blurHMaterial.CurrentTechnique = string.Format("Horizontal{0}", kernel.SampleCount);
					blurVMaterial.CurrentTechnique = string.Format("Vertical{0}", kernel.SampleCount);
				}

				lastKernelSampleCount = kernel.SampleCount;

				// Each level downsamples the previous result, blurs horizontally into targets1,
				// then vertically back into targets0. Level i therefore ends in
				// bloomBlurTargets0[i], which the next level reads.
				CorrectUv(downscaleMaterial, last.ColorTexture, bloomBlurTargets0[i].ColorTexture, true);
				bloomBlurTargets0[i].BlitTexture(last.ColorTexture, downscaleMaterial, BlitTextureOptions.None);

				CorrectUv(blurHMaterial, bloomBlurTargets0[i].ColorTexture, bloomBlurTargets1[i].ColorTexture, true);
				bloomBlurTargets1[i].BlitTexture(bloomBlurTargets0[i].ColorTexture, blurHMaterial, BlitTextureOptions.None);

				CorrectUv(blurVMaterial, bloomBlurTargets1[i].ColorTexture, bloomBlurTargets0[i].ColorTexture, true);
				bloomBlurTargets0[i].BlitTexture(bloomBlurTargets1[i].ColorTexture, blurVMaterial, BlitTextureOptions.None);

				last = bloomBlurTargets0[i];
			}
		}

		#region Properties
		/// <summary>
		/// The sigma used for the Gaussian blur. The larger the sigma, the blurrier the image.
		/// </summary>
		public float Sigma
		{
			get { return sigma; }
			set
			{
				if (sigma != value)
				{
					sigma = value;
					UpdateKernels();
				}
			}
		}

		/// <summary>
		/// Sigma multiplication factor used for each kernel. The higher the number, the more different each iteration is.
		/// </summary>
		public float SigmaScale
		{
			get { return sigmaScale; }
			set
			{
				if (sigmaScale != value)
				{
					sigmaScale = value;
					UpdateKernels();
				}
			}
		}

		public BloomSampling Sampling
		{
			get { return sampling; }
			set
			{
				sampling = value;
				UpdateKernels();
			}
		}

		/// <summary>
		/// The amount of error that the implementation has from what it should be.
		/// </summary>
		public float TailLoss
		{
			get { return tailLoss; }
		}
		#endregion /Properties

		/// <summary>
		/// Updates kernel properties and sets the tail loss. Because several kernels with different radios are used, the tailLoss is taken as the largest kernel loss.
		/// </summary>
		private void UpdateKernels()
		{
			// The kernel array is reallocated only when blurCount no longer matches its length;
			// otherwise it is refilled in place.
			if (kernels == null || kernels.Length != blurCount)
			{
				kernels = new LinearGaussianKernel[blurCount];
			}

			tailLoss = 0;

			for (int i = 0; i < blurCount; i++)
			{
				LinearGaussianKernel kernel;

				// In auto mode each level may get a different tap count, which is why Update
				// switches the blur technique per level.
				if (Sampling == BloomSampling.DualLinearAuto)
				{
					// Level i uses sigma times SigmaScale to the power i; for example, sigma 1 and
					// scale 1.3 give 1, 1.3, 1.69.
					kernel = LinearGaussianKernel.FromSigmaLoss(Sigma * GameMath.Pow(SigmaScale, i), 0.06f);

				}
				else
				{
					// DualLinear7 maps to size 13 because size 13 yields 7 taps, matching the
					// shader technique suffix.
					var kernelSize = Sampling == BloomSampling.DualLinear5 ?
						9 :
						Sampling == BloomSampling.DualLinear7 ?
							13 :
							9;

					kernel = LinearGaussianKernel.FromSigmaSize(Sigma * GameMath.Pow(SigmaScale, i), kernelSize);
				}

				if (kernel.Loss > tailLoss)
				{
					tailLoss = kernel.Loss;
				}

				kernels[i] = kernel;
			}

			// This recomputes the same maximum as the loop above over all current kernels.
			tailLoss = kernels?.Max(k => k.Loss) ?? 0;
		}

		/// <summary>
		/// Applies a set of parameters from a kernel to a material.
		/// </summary>
		/// <param name="material">The target material on which the parameters will be applied.</param>
		/// <param name="kernel">The source kernel from which to copy the parameters.</param>
		private void ApplyKernelParameters(Material material, LinearGaussianKernel kernel)
		{
			// parameterSet is the center index. SampleCount 5 gives 2, filling Weight0..Weight2
			// and Offset0..Offset4.
			var parameterSet = kernel.SampleCount / 2;

			// Parameter name strings are cached and only grown, so larger kernels reuse the names
			// built for smaller ones.
			if (WeightParamStr.Count < parameterSet + 1)
			{
				for (var i = WeightParamStr.Count; i <= parameterSet; i++)
				{
					WeightParamStr.Add(string.Format("Weight{0}", i));

					if (i > 0)
					{
						OffsetParamStr.Add(string.Format("Offset{0}", i * 2 - 1));
					}

					OffsetParamStr.Add(string.Format("Offset{0}", i * 2));
				}
			}

			var weight = kernel.Weights[parameterSet];
			var offset = kernel.Offsets[parameterSet];

			material.GetParameter(WeightParamStr[0]).SetValue(weight);
			material.GetParameter(OffsetParamStr[0]).SetValue(offset);

			for (int i = 1; i <= parameterSet; i++)
			{
				weight = kernel.Weights[parameterSet + i];
				material.GetParameter(WeightParamStr[i]).SetValue(weight);

				offset = kernel.Offsets[parameterSet + i];
				// For each step i from center, the odd offset slot takes the right tap and the
				// even slot the mirrored left tap, while the weight is read only from the right
				// side. This assumes the weights are symmetric.
				material.GetParameter(OffsetParamStr[i * 2 - 1]).SetValue(offset);

				offset = kernel.Offsets[parameterSet - i];
				material.GetParameter(OffsetParamStr[i * 2]).SetValue(offset);
			}
		}

		/// <summary>
		/// Allocates the render targets required. Checks if previously allocated for the current source, and if it has a different width or height, reallocates them to ensure correct sizes.
		/// </summary>
		/// <param name="source">The source texture with the unprocessed original image.</param>
		/// <param name="renderInfo">The information about the current render pass, including the destination target.</param>
		private void UpdateRenderTargets(RenderTarget source, RenderInfo renderInfo)
		{
			var viewId = renderInfo.ViewId;
			int width = 0, height = 0;

			previousSourceWidth.TryGetValue(viewId, out width);
			previousSourceHeight.TryGetValue(viewId, out height);

			// Sizes are tracked per view, but the targets are shared. Two views with different
			// sizes on one Bloom reallocate every frame.
			if (source.Width != width || source.Height != height)
			{
				previousSourceWidth[viewId] = source.Width;
				previousSourceHeight[viewId] = source.Height;

				ReleaseTargets();

				PixelFormat pixelFormat = source.ColorTexture.Format;

				// Bright pass
				brightPassTarget = new RenderTarget(source.Width / brightPassDownscaleFactor, source.Height / brightPassDownscaleFactor, pixelFormat, DepthFormat.None,
					RenderTargetOptions.None);

				// The bright pass is half the source. Each level halves again, clamped to at least
				// 1; for example, 1920 gives 960, then 480, 240, 120.
				int blurWidth = brightPassTarget.Width, blurHeight = brightPassTarget.Height;
				bloomBlurTargets0 = new List<RenderTarget>();
				bloomBlurTargets1 = new List<RenderTarget>();

				blurWidth = brightPassTarget.Width;
				blurHeight = brightPassTarget.Height;

				for (int i = 0; i < blurCount; i++)
				{
					RenderTarget blurTarget0 = null, blurTarget1 = null;

					blurWidth /= downscaleFactor;
					blurHeight /= downscaleFactor;

					if (blurWidth < 1)
						blurWidth = 1;

					if (blurHeight < 1)
						blurHeight = 1;

					blurTarget0 = new RenderTarget(blurWidth, blurHeight, pixelFormat, DepthFormat.None, RenderTargetOptions.None);
					blurTarget0.ColorTexture.Filter = TextureFilter.LinearMipNone;

					bloomBlurTargets0.Add(blurTarget0);

					blurTarget1 = new RenderTarget(blurWidth, blurHeight, pixelFormat, DepthFormat.None, RenderTargetOptions.None);
					blurTarget1.ColorTexture.Filter = TextureFilter.LinearMipNone;

					bloomBlurTargets1.Add(blurTarget1);
				}

				// Linear filtering is needed so the fractional kernel offsets and the downscale
				// blends interpolate between texels.
				source.ColorTexture.Filter = TextureFilter.LinearMipNone;
				brightPassTarget.ColorTexture.Filter = TextureFilter.LinearMipNone;
			}
		}

		/// <summary>
		/// Gets all textures used generated for the bloom. Mostly used for editor preview.
		/// </summary>
		public IEnumerable<Texture> GetBloomTextures()
		{
			// This is valid only after Update has allocated the targets; before that the list is
			// null.
			return bloomBlurTargets0.Select(t => t.ColorTexture);
		}

		/// <summary>
		/// Sets the constants required for sampling a texture beyond its original bounds (i.e. bloom). Makes sure the edges are not stretched/cut off when scaling the rendering to a smaller texture.
		/// </summary>
		/// <param name="material">The target material on which the parameters will be applied.</param>
		/// <param name="source">The texture that contains the original image.</param>
		/// <param name="target">The texture to which the shader render results will be bound.</param>
		/// <param name="integralScale">Whether to or not to clamp the scale to whole multiples of the target size within the source image.</param>
		private void CorrectUv(Material material, Texture source, Texture target, bool integralScale)
		{
			var uvScale = Vector2.One;

			if (integralScale)
			{
				// The scale is rounded down to a whole multiple, so a 7-wide source into a 3-wide
				// target uses scale 2 and samples 6/7 of the width, avoiding a stretched edge.
				var scaleX = GameMath.Floor(source.Width / (float)target.Width);
				var scaleY = GameMath.Floor(source.Height / (float)target.Height);

				uvScale = new Vector2(target.Width * scaleX / source.Width, target.Height * scaleY / source.Height);
			}

			// The offset shifts from the target's texel centers to the source's texel centers; for
			// 8 to 4 it is -0.125 + 0.0625 = -0.0625.
			var uvOffset = new Vector2(-0.5f / target.Width + 0.5f / source.Width, -0.5f / target.Height + 0.5f / source.Height);

			material.GetParameter("uvScale").SetValue(uvScale);
			material.GetParameter("uvOffset").SetValue(uvOffset);
		}

		#region Destroy methods
		private void ReleaseMaterials()
		{
			lastKernelSampleCount = -1;

			if (downscaleMaterial != null)
			{
				downscaleMaterial.DataChanged -= material_DataChanged;
				downscaleMaterial.Dispose();
				downscaleMaterial = null;
			}

			if (brightPassMaterial != null)
			{
				brightPassMaterial.DataChanged -= material_DataChanged;
				brightPassMaterial.Dispose();
				brightPassMaterial = null;
			}

			if (blurHMaterial != null)
			{
				blurHMaterial.DataChanged -= material_DataChanged;
				blurHMaterial.Dispose();
				blurHMaterial = null;
			}

			if (blurVMaterial != null)
			{
				blurVMaterial.DataChanged -= material_DataChanged;
				blurVMaterial.Dispose();
				blurVMaterial = null;
			}
		}

		/// <summary>
		/// This is also called on every resize, so the bright-pass and blur lists are rebuilt
		/// together.
		/// </summary>
		private void ReleaseTargets()
		{
			brightPassTarget?.Dispose();
			brightPassTarget = null;

			if (bloomBlurTargets0 != null)
			{
				foreach (RenderTarget t in bloomBlurTargets0)
				{
					t.Dispose();
				}
				bloomBlurTargets0 = null;
			}

			if (bloomBlurTargets1 != null)
			{
				foreach (RenderTarget t in bloomBlurTargets1)
				{
					t.Dispose();
				}
				bloomBlurTargets1 = null;
			}
		}

		public virtual void Dispose()
		{
			ReleaseTargets();
			ReleaseMaterials();
		}

		/// <summary>
		/// Class containing the logic to generate normal probability distribution kernels for the bloom implementation.
		/// </summary>
		public class LinearGaussianKernel
		{
			/// <summary>
			/// Generates a kernel from a certain sigma (standard deviation) and a maximum sample loss (error). If the maxLoss parameter is not satisfied by a 5 sample kernel,
			/// it will create an extended 9 sample kernel. If it's not satisfied by the 9 sample kernel, it will again create an extended 13 sample kernel.
			/// </summary>
			/// <param name="sigma">The standard deviation to use while creating the kernel.</param>
			/// <param name="maxLoss">The maximum loss (error) that the result of the kernel must satisfy.</param>
			/// <returns></returns>
			public static LinearGaussianKernel FromSigmaLoss(float sigma, float maxLoss)
			{
				// Sizes are tried in order 5, 9, 13; if even 13 exceeds maxLoss, the 13 kernel is
				// returned anyway.
				var kernel = new LinearGaussianKernel(5, sigma);

				if (kernel.Loss > maxLoss)
				{
					kernel = new LinearGaussianKernel(9, sigma);
				}

				if (kernel.Loss > maxLoss)
				{
					kernel = new LinearGaussianKernel(13, sigma);
				}

				return kernel;
			}

			/// <summary>
			/// Generates a kernel from a specific standard deviation and kernel size.
			/// </summary>
			/// <param name="sigma">The standard deviation to use while creating the kernel.</param>
			/// <param name="kernelSize">The size (in sample number / radio) of the kernel.</param>
			/// <returns></returns>
			public static LinearGaussianKernel FromSigmaSize(float sigma, int kernelSize)
			{
				var kernel = new LinearGaussianKernel(kernelSize, sigma);

				return kernel;
			}

			private LinearGaussianKernel(int size, float sigma)
			{
				if (size == 0)
					throw new ArgumentException("Kernel size can't be zero");

				KernelSize = size;
				Sigma = sigma;
				Weights = new List<float>();
				Offsets = new List<float>();

				// An even size gives a one-sided kernel; an odd size adds a center tap, so
				// sampleSets counts taps on both sides. Size 5 gives 3 taps, 9 gives 5, 13 gives
				// 7.
				bool oneSided = (size & 1) == 0;
				int simpsonScale = 4;
				float positiveWeight = 0;

				int sampleSets = size / 2 + (oneSided ? 0 : 1);
				SampleCount = sampleSets;

				// Taps run symmetrically from -sampleSets/2 to +sampleSets/2, so Weights and
				// Offsets are ordered left to right with the center at index sampleSets/2.
				for (int i = -sampleSets / 2; i <= sampleSets / 2; i++)
				{
					float x = i * 2f;
					if (!oneSided)
					{
						// In an odd kernel each non-center tap is pulled half a texel toward the
						// center, so the taps tile the axis without overlapping the center's
						// [-0.5, 0.5] span.
						x -= System.Math.Sign(i) * 0.5f;
					}

					float xl = x - 1;
					float xr = x + 1;

					if (!oneSided && i == 0)
					{
						xl = -0.5f;
						xr = 0.5f;
					}

					// Each tap covers two texels; Simpson integration of the Gaussian over each
					// half gives how much weight falls left and right of x.
					float Wl = Numerics.SimpsonRule(delegate (float xi) { return Numerics.NormalGaussian(xi, sigma); }, xl, x, simpsonScale);
					float Wr = Numerics.SimpsonRule(delegate (float xi) { return Numerics.NormalGaussian(xi, sigma); }, x, xr, simpsonScale);

					float weight = Wl + Wr;
					positiveWeight += weight;
					Weights.Add(weight);

					float offset;

					if (oneSided)
					{
						// The offset is placed between the two texels in proportion to their
						// weights, so a single linear-filtered fetch returns their weighted sum.
						offset = 2 * i + Wr / weight;
					}
					else
					{
						if (i > 0)
						{
							offset = 2 * i - 1 + Wr / weight;
						}
						else if (i < 0)
						{
							offset = 2 * i + Wr / weight;
						}
						else
						{
							offset = 0;
						}
					}
					Offsets.Add(offset);
				}

				// Loss is the Gaussian area outside the sampled span. The weights are then
				// normalized so they sum to 1 and overall brightness is kept.
				Loss = 1.0f - positiveWeight;

				for (int i = 0; i < Weights.Count; i++)
				{
					Weights[i] /= positiveWeight;
				}
			}

			public int KernelSize
			{
				get;
				private set;
			}

			public int SampleCount
			{
				get;
				private set;
			}

			public float Sigma
			{
				get;
				private set;
			}

			public List<float> Weights
			{
				get;
				private set;
			}

			public List<float> Offsets
			{
				get;
				private set;
			}

			public float Loss
			{
				get;
				private set;
			}
		}
		#endregion /Destroy methods
	}
}
