/*
 * Places a textured quad in the world as a mesh part and, on each render, can turn it to face the
 * camera. Setters rebuild only what a change affects: size, color and opacity rebuild the quad;
 * texture name and sRGB flag reload the texture once the component is Created; technique and depth
 * test reload the material and then the quad, because the part is built with whatever material is
 * current. OnCreate records the starting world rotation, loads any missing texture and material,
 * then builds the quad. OnRender pushes texture and flare values into the material, applies
 * billboard rotation and picks a culling mode, while the IFastAccess members read and write state
 * by integer token.
 */
namespace Ixtarex.Engine
{
    using System;
    using System.ComponentModel;
    using Ixtarex.Aspects;
    using Ixtarex.Util;

    /// <summary>
    /// Allows a 2d sprite to be placed in the 3d world.
    /// </summary>
    [Component("Graphics/Sprite", false)]
    [KeepInHeadlessMode(false)]
    public class SpriteComponent : MeshComponent, IFastAccess
    {
        /// <summary>
        /// Recorded in OnCreate; it is only read and written through fast access by token.
        /// </summary>
        private Vector3 originalTranslation;
        /// <summary>
        /// World rotation at creation time; OnRender multiplies the camera rotation onto it, and
        /// turning FaceCamera off restores it.
        /// </summary>
        private Quaternion originalRotation;
        /// <summary>
        /// Color and opacity are kept apart here but baked together into each vertex color by
        /// UpdateQuad.
        /// </summary>
        private Color32 color;
        private float opacity;
        private Vector2 size;
        private string textureName;
        private bool faceCamera;

        /// <summary>
        /// Owned by this component: UpdateTexture disposes the previous instance before replacing
        /// it, and OnDestroy disposes it and clears the field.
        /// </summary>
        protected Texture texture;
        /// <summary>
        /// Owned like texture; rebuilt by UpdateMaterial and bound to the mesh part at the next
        /// UpdateQuad.
        /// </summary>
        protected Material material;
        /// <summary>
        /// Defaults to the enum's zero value until set; UpdateMaterial maps it to a named material
        /// technique.
        /// </summary>
        protected SpriteTechnique technique;

        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteComponent"/> class.
        /// </summary>
        public SpriteComponent()
        {
            this.size = Vector2.One;
            this.color = Color32.White;
            this.opacity = 1.0f;
            this.FlareFactor = 1.0f;
            this.faceCamera = true;
        }

        /// <summary>
        /// Order matters here: the material must exist before UpdateQuad so the new part is built
        /// with it, and a texture or material already set through fast access is kept rather than
        /// reloaded.
        /// </summary>
        protected override void OnCreate()
        {
            base.OnCreate();

            // Captured after base creation so the recorded pose is the object's placement when the
            // sprite comes alive.
            originalTranslation = GameObject.WorldPosition;
            originalRotation = GameObject.WorldRotation;

            if (texture == null)
            {
                UpdateTexture();
            }

            if (material == null)
            {
                UpdateMaterial();
            }
            UpdateQuad();
        }

        /// <summary>
        /// Both resources are nulled after disposal so a later OnCreate sees them as missing and
        /// reloads them.
        /// </summary>
        protected override void OnDestroy()
        {
            texture?.Dispose();
            texture = null;

            material?.Dispose();
            material = null;
        }

        /// <summary>
        /// Gets or sets the size of the sprite.
        /// </summary>
        public Vector2 Size
        {
            get
            {
                return size;
            }

            set
            {
                // Assigning an equal size does no work; any real change discards and rebuilds the
                // quad part.
                if (size != value)
                {
                    size = value;
                    UpdateQuad();
                }
            }
        }

        /// <summary>
        /// Gets or sets the orientation of a sprite (only applies when facing the camera).
        /// </summary>
        [Category("Orientation")]
        [VisibleIf("FaceCamera")]
        public Angle Orientation { get; set; } = Angle.Zero;

        /// <summary>
        /// Gets or sets the sprite color.
        /// </summary>
        public Color32 Color
        {
            get
            {
                return color;
            }

            set
            {
                // Compared with Equals so an identical color skips the quad rebuild.
                if (!color.Equals(value))
                {
                    color = value;
                    UpdateQuad();
                }
            }
        }

        /// <summary>
        /// Gets or sets the texture file used to render in the sprite.
        /// </summary>
        [FileName("Texture", "*.tga;*.png")]
        public string TextureName
        {
            get
            {
                return textureName;
            }

            set
            {
                if (textureName != value)
                {
                    textureName = value;
                    // Before creation only the name is stored; OnCreate loads the texture later
                    // because texture is still null then.
                    if (Created)
                    {
                        UpdateTexture();
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets if the texture should be loaded with SRGB.
        /// </summary>
        [Description("Creates the texture with SRGB format")]
        public bool UseSRGB
        {
            get
            {
                return useSrgb;
            }

            set
            {
                if (useSrgb != value)
                {
                    useSrgb = value;
                    // The pixel format of both the loaded file and the white fallback depends on
                    // this flag, so a change after creation reloads the texture.
                    if (Created)
                    {
                        UpdateTexture();
                    }
                }
            }
        }

        /// <summary>
        /// Written into the material parameter named by flareFactorParameterName on every render.
        /// </summary>
        public float FlareFactor { get; set; } = 1.0f;

        /// <summary>
        /// Gets or sets the opacity of a sprite.
        /// </summary>
        public float Opacity
        {
            get
            {
                return opacity;
            }

            set
            {
                // Exact float comparison, so only an identical value skips the rebuild; opacity is
                // baked into vertex colors, so it needs a new quad.
                if (opacity != value)
                {
                    opacity = value;
                    UpdateQuad();
                }
            }
        }

        /// <summary>
        /// Gets or sets if the Sprite is face to the camera or not.
        /// </summary>
        [Category("Orientation")]
        public bool FaceCamera
        {
            get
            {
                return faceCamera;
            }

            set
            {
                if (faceCamera != value)
                {
                    faceCamera = value;

                    // Reset rotation if face camera is disabled. 
                    if (!faceCamera && Created)
                    {
                        GameObject.WorldRotation = originalRotation;
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets if the Sprite is center oriented or to the camera.
        /// </summary>
        [Category("Orientation")]
        [VisibleIf("FaceCamera")]
        public bool CenterOriented { get; set; } = false;

        /// <summary>
        /// Copied into the material by UpdateMaterial, so it has effect only once the material is
        /// rebuilt.
        /// </summary>
        private bool depthTestEnabled = true;

        /// <summary>
        /// Toggling reloads the whole material and then rebuilds the quad so the part is bound to
        /// the new material.
        /// </summary>
        public bool DepthTestEnabled
        {
            get
            {
                return depthTestEnabled;
            }
            set
            {
                if (depthTestEnabled != value)
                {
                    depthTestEnabled = value;
                    UpdateMaterial();
                    UpdateQuad();
                }
            }
        }

        /// <summary>
        /// Same rebuild sequence as DepthTestEnabled: material first, then the quad that references
        /// it.
        /// </summary>
        public SpriteTechnique Technique
        {
            get
            {
                return technique;
            }

            set
            {
                if (technique != value)
                {
                    technique = value;
                    UpdateMaterial();
                    UpdateQuad();
                }
            }
        }

        /// <summary>
        /// Update the quad.
        /// </summary>
        protected virtual void UpdateQuad()
        {
            // Any earlier part is removed first, so the mesh always holds exactly one part after
            // this call.
            ClearParts();
            // The part takes the current material reference, so a material replaced later is only
            // used once this method runs again.
            var part = AddPart<Vertex>(PrimitiveType.TriangleList, 6, 0, material, MeshOptions.None);

            // The color scaled by Opacity goes into all six vertices; this is why Color and
            // Opacity both trigger a rebuild.
            Color32 colorAndOpacity = (Color.ToColor() * Opacity).ToColor32();
            // The quad is centered on the object: a Size of (2, 1) gives halfSize (1, 0.5), so
            // corners sit at x = ±1 and y = ±0.5 in the local z = 0 plane.
            Vector2 halfSize = Size * 0.5f;

            // Two triangles share the diagonal from the top-right to the bottom-left corner, with
            // the two corners listed twice instead of using indices. Texture v is 0 at the top
            // edge and 1 at the bottom, and u runs from 0 at the left to 1 at the right.
            part.SetVertices(new[]
            {
                new Vertex() { Position = new Vector3(halfSize.X, halfSize.Y, 0), Texture = new Vector2(1, 0), Color = colorAndOpacity },
                new Vertex() { Position = new Vector3(-halfSize.X, halfSize.Y, 0), Texture = new Vector2(0, 0), Color = colorAndOpacity },
                new Vertex() { Position = new Vector3(-halfSize.X, -halfSize.Y, 0), Texture = new Vector2(0, 1), Color = colorAndOpacity },
                new Vertex() { Position = new Vector3(-halfSize.X, -halfSize.Y, 0), Texture = new Vector2(0, 1), Color = colorAndOpacity },
                new Vertex() { Position = new Vector3(halfSize.X, -halfSize.Y, 0), Texture = new Vector2(1, 1), Color = colorAndOpacity },
                new Vertex() { Position = new Vector3(halfSize.X, halfSize.Y, 0), Texture = new Vector2(1, 0), Color = colorAndOpacity }
            });

            // Six vertices in a triangle list make two triangles.
            part.PrimitiveCount = 2;
        }

        /// <summary>
        /// Update the _texture.
        /// </summary>
        protected void UpdateTexture()
        {
            // The old texture is disposed before any replacement is made, so the field briefly
            // refers to a disposed object until it is reassigned below.
            if (texture != null)
            {
                texture.Dispose();
            }

            // With no file name the sprite shows a solid white texture, so the quad appears in its
            // vertex color alone.
            if (string.IsNullOrEmpty(textureName))
            {
                texture = Texture2D.FromSolidColor(Ixtarex.Engine.Color.White, UseSRGB ? PixelFormat.R8G8B8A8_UNorm_SRgb : PixelFormat.R8G8B8A8_UNorm);
                return;
            }

            try
            {
                // The sRGB choice is passed as a creation option for files and as a pixel format
                // for the fallback.
                texture = Texture.FromFile(textureName, UseSRGB ? Texture.CreateOptions.SRGB : Texture.CreateOptions.Default);
                // Clamp keeps edge texels from wrapping around; it is set only on textures loaded
                // from a file.
                texture.WrapMode = TextureWrap.Clamp;

            }
            catch
            {
                // Any failure while loading falls back to the same white texture as an empty name,
                // so after this method texture holds either the file or white.
                texture = Texture2D.FromSolidColor(Ixtarex.Engine.Color.White, UseSRGB ? PixelFormat.R8G8B8A8_UNorm_SRgb : PixelFormat.R8G8B8A8_UNorm);
            }
        }

        /// <summary>
        /// Update the _material.
        /// </summary>
        protected void UpdateMaterial()
        {
            if (material != null)
            {
                material.Dispose();
            }

            // The material is always reloaded from materialFilename, so a derived class can change
            // that field before creation to use another shader file.
            material = Material.FromFile(materialFilename, "");

            // A technique value not listed here leaves whatever technique the material file
            // selects by default.
            switch (technique)
            {
                case SpriteTechnique.AlphaBlend:
                    material.CurrentTechnique = "Alpha";
                    break;
                case SpriteTechnique.Additive:
                    material.CurrentTechnique = "Additive";
                    break;
                case SpriteTechnique.Opaque:
                    material.CurrentTechnique = "Opaque";
                    break;
                case SpriteTechnique.Premultiplied:
                    material.CurrentTechnique = "Premultiplied";
                    break;
            }
            material.DepthTestEnabled = depthTestEnabled;
        }

        /// <summary>
        /// Every technique except Opaque counts as transparent, Additive and Premultiplied
        /// included.
        /// </summary>
        private bool IsMaterialTransparent()
        {
            return technique != SpriteTechnique.Opaque;
        }

        /// <summary>
        /// Name of the material parameter that receives the texture in OnRender; it can be changed
        /// through fast access.
        /// </summary>
        private string textureParameterName = "BaseColor";

        private string flareFactorParameterName = "FlareScale";

        private bool useSrgb = true;
        /// <summary>
        /// Protected so subclasses can point UpdateMaterial at a different material file.
        /// </summary>
        protected string materialFilename = "Shaders/Engine/Sprite.bdae";

        /// <summary>
        /// Render the meshes.
        /// </summary>
        /// <param name="renderInfo"></param>
        public override void OnRender(RenderInfo renderInfo)
        {
            // Parameters are pushed on each render rather than at load time, so a changed
            // FlareFactor or a reloaded texture needs no material rebuild.
            material?.GetParameter(flareFactorParameterName).SetValue(FlareFactor);
            material?.GetParameter(textureParameterName).SetValue(texture);

            var camera = renderInfo.Camera;

            // Billboarding needs a camera; without one the object keeps its current world
            // rotation.
            if (FaceCamera && camera != null)
            {
                // Orientation spins the sprite about the front axis, so it works as a roll applied
                // within the billboard plane.
                var orientation = Quaternion.FromAngleAxis(Orientation, Vector3.Front);

                if (CenterOriented)
                {
                    // The camera-to-sprite direction is projected onto the camera's right and up
                    // axes to find where the sprite sits around the view center.
                    var direction = GameObject.WorldPosition - camera.GameObject.WorldPosition;
                    var depth = direction.Dot(camera.GameObject.Right);
                    // A sprite straight to the camera's right gives atan2(0, positive) = 0, so no
                    // extra roll; one straight above gives 90 degrees, and the quad is rolled by
                    // -90 degrees.
                    Angle angleY = GameMath.Atan2(direction.Dot(camera.GameObject.Up), depth);
                    orientation *= Quaternion.FromAngleAxis(-angleY, Vector3.Front);
                }
                // The rotation recorded at creation comes first, then the camera rotation, then
                // the roll, so the quad keeps the camera's facing while staying offset by its
                // initial pose.
                GameObject.WorldRotation = originalRotation * camera.GameObject.WorldRotation * orientation;
            }

            // A transparent sprite at exactly zero opacity is culled outright instead of being
            // tested against the frustum; an Opaque sprite is drawn even at zero opacity.
            if (IsMaterialTransparent() && Opacity == 0.0f)
            {
                SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.EAC_ALWAYS_FAIL);
            }
            else
            {
                SetAutomaticCulling(glitch.scene.E_CULLING_TYPE.EAC_FRUSTUM_BOX);
            }
        }

        /// <summary>
        /// Level counts how many classes up the hierarchy the token belongs to: 0 means this class,
        /// anything higher is passed to the base with one level removed.
        /// </summary>
        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            if (level != 0)
            {
                base.WriteFastValue(token, level - 1, value);
                return;
            }

            switch (token)
            {
                // Tokens 1 to 15 write backing fields directly and trigger no rebuild; tokens 16
                // to 26 go through the properties, so they run the same change checks and rebuilds
                // as ordinary assignment.
                case 1: this.depthTestEnabled = (bool)value; break;
                case 2: this.textureParameterName = (string)value; break;
                case 3: this.flareFactorParameterName = (string)value; break;
                case 4: this.originalTranslation = (Vector3)value; break;
                case 5: this.originalRotation = (Quaternion)value; break;
                case 6: this.color = (Color32)value; break;
                case 7: this.opacity = (float)value; break;
                case 8: this.size = (Vector2)value; break;
                case 9: this.textureName = (string)value; break;
                case 10: this.useSrgb = (bool)value; break;
                case 11: this.faceCamera = (bool)value; break;
                case 12: this.texture = (Texture)value; break;
                case 13: this.material = (Material)value; break;
                case 14: this.technique = (SpriteTechnique)value; break;
                case 15: this.materialFilename = (string)value; break;
                case 16: this.Size = (Vector2)value; break;
                case 17: this.Color = (Color32)value; break;
                case 18: this.TextureName = (string)value; break;
                case 19: this.UseSRGB = (bool)value; break;
                case 20: this.Opacity = (float)value; break;
                case 21: this.FaceCamera = (bool)value; break;
                case 22: this.Orientation = (Angle)value; break;
                case 23: this.CenterOriented = (bool)value; break;
                case 24: this.FlareFactor = (float)value; break;
                case 25: this.DepthTestEnabled = (bool)value; break;
                case 26: this.Technique = (SpriteTechnique)value; break;
                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Mirrors SetFastValue token for token, so each number names the same member in both
        /// directions; an unknown token throws FastAccessException.
        /// </summary>
        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
                return base.ReadFastValue(token, level - 1);
            switch (token)
            {
                case 1: return (object)this.depthTestEnabled;
                case 2: return (object)this.textureParameterName;
                case 3: return (object)this.flareFactorParameterName;
                case 4: return (object)this.originalTranslation;
                case 5: return (object)this.originalRotation;
                case 6: return (object)this.color;
                case 7: return (object)this.opacity;
                case 8: return (object)this.size;
                case 9: return (object)this.textureName;
                case 10: return (object)this.useSrgb;
                case 11: return (object)this.faceCamera;
                case 12: return (object)this.texture;
                case 13: return (object)this.material;
                case 14: return (object)this.technique;
                case 15: return (object)this.materialFilename;
                case 16: return (object)this.Size;
                case 17: return (object)this.Color;
                case 18: return (object)this.TextureName;
                case 19: return (object)this.UseSRGB;
                case 20: return (object)this.Opacity;
                case 21: return (object)this.FaceCamera;
                case 22: return (object)this.Orientation;
                case 23: return (object)this.CenterOriented;
                case 24: return (object)this.FlareFactor;
                case 25: return (object)this.DepthTestEnabled;
                case 26: return (object)this.Technique;
                default: throw new FastAccessException(token);
            }
        }

        /// <summary>
        /// Maps a declaring-type and member-name key to its token; built on first use and shared by
        /// every instance.
        /// </summary>
        static System.Collections.Generic.Dictionary<FastTokenKey, int> __FastAccessMap;

        /// <summary>
        /// Synchronized makes calls to this static method run one at a time, so two threads cannot
        /// both build the map on first use.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(
         System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static int ResolveSpriteComponentFastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
                __FastAccessMap = new System.Collections.Generic.Dictionary<FastTokenKey, int>(26)
                {
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"depthTestEnabled")] = 1,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"textureParameterName")] = 2,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"flareFactorParameterName")] = 3,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"originalTranslation")] = 4,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"originalRotation")] = 5,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"color")] = 6,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"opacity")] = 7,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"size")] = 8,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"textureName")] = 9,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"useSrgb")] = 10,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"faceCamera")] = 11,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"texture")] = 12,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"material")] = 13,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"technique")] = 14,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"materialFilename")] = 15,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"Size")] = 16,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"Color")] = 17,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"TextureName")] = 18,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"UseSRGB")] = 19,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"Opacity")] = 20,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"FaceCamera")] = 21,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"Orientation")] = 22,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"CenterOriented")] = 23,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"FlareFactor")] = 24,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"DepthTestEnabled")] = 25,
                    [new FastTokenKey(@"[Ixtarex.Engine.dll]Ixtarex.Engine.SpriteComponent", @"Technique")] = 26,
                };
            int token;
            // A key not in this class's map is passed on to MeshComponent.GetIndex with level + 1, so a
            // name declared on a base class resolves to that class's token tagged with its depth.
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
                token = MeshComponent.GetIndex(fastTokenKey, level + 1);
            else
                token |= level << 24;
            // The token number is in the low bits and the level is shifted into bit 24 and up:
            // "size" at level 0 gives 8, at level 2 gives 8 | (2 << 24) = 33554440.
            return token;
        }

        /// <summary>
        /// Vertex layout used by the quad part: position, one texture coordinate and one color,
        /// each marked by attribute for the vertex format.
        /// </summary>
        protected struct Vertex
        {
            /// <summary>
            /// Vertex Position.
            /// </summary>
            [VertexPosition]
            public Vector3 Position;

            /// <summary>
            /// Vertex Texture.
            /// </summary>
            [VertexTexture(0)]
            public Vector2 Texture;

            /// <summary>
            /// Vertex Color.
            /// </summary>
            [VertexColor(0)]
            public Color32 Color;
        }
    }
}
