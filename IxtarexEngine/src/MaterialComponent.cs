/*
 * Wraps a rendering material as an editable component. It loads the material from a file or a
 * native handle, keeps user-set parameters and render states in a dictionary, and pushes them onto
 * the material, onto the meshes it finds, and onto the same-named materials those meshes hold.
 * Edits made before the component is created only set flags, and OnCreate replays them. A change
 * to the loaded material's data triggers a reload that copies the old settings and re-applies the
 * material, the technique and then the parameters. A numbered-token path reads and writes its
 * fields and properties.
 */
using System.Collections.Generic;
using System.Linq;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Aspects;

namespace Ixtarex.Engine
{
    /// <summary>
    /// Besides its own fields, the component answers property queries for every technique parameter
    /// the material exposes, through IPropertyProvider, so editors can show shader parameters next
    /// to the fixed render-state properties.
    /// </summary>
    [Component("Graphics/Material", false)]
    [KeepInHeadlessMode(false)]
    public class MaterialComponent : Component, IPropertyProvider, IColladaNodeComponent, System.IDisposable, IFastAccess
    {
        /// <summary>
        /// Holds the user's overrides, keyed by shader parameter name or by a render-state key
        /// starting with "!". Each reload and each create replays them, so they outlive the
        /// material objects they are applied to.
        /// </summary>
        private Dictionary<string, object> parameters = new Dictionary<string, object>();
        /// <summary>
        /// Only namedOverride starts as true; the three apply flags start false and are raised only
        /// by edits or loads made before Created is true.
        /// </summary>
        private bool applyMaterialOnCreate, applyTechniqueOnCreate, applyParametersOnCreate, namedOverride = true;
        /// <summary>
        /// Cache that maps the hash of a material name to the mesh providers under the collada root
        /// that carry a material of that name. It is built lazily in GetColladaMeshes and cleared
        /// when the component is bound to a new node.
        /// </summary>
        private Dictionary<int, List<IMaterialProvider>> meshByMaterials;

        [Preserve]
        public MaterialComponent()
        {

        }

        [Preserve]
        public MaterialComponent(System.IntPtr handle)
        {
            // Used when the native side creates the component around an existing material, so the
            // material, file name and name are taken from that handle.
            InitFromHandle(handle);
        }

        public void Dispose()
        {
            // The change handler is removed before disposal, so disposing cannot fire a reload on
            // a half-torn-down component.
            if (material != null)
            {
                material.DataChanged -= Material_DataChanged;
                material.Dispose();
                material = null;
            }
        }

        private void InitFromHandle(System.IntPtr handle)
        {
            // Any material held before is unhooked and disposed first, so rebinding never leaves
            // two materials feeding Material_DataChanged.
            if (material != null)
            {
                material.DataChanged -= Material_DataChanged;
                material.Dispose();
                material = null;
            }
            material = Material.FromHandle(handle);
            material.DataChanged += Material_DataChanged;

            // The file name field is set directly rather than through FileName, which avoids the
            // reload that the property setter would start.
            fileName = material.FileName;
            if (material?.Name != null)
            {
                Name = material.Name;
                return;
            }
            // Falls back to the name "Material" when the native material has no name.
            SetName("Material", true);
        }

        void IColladaNodeComponent.BindToNode(System.IntPtr node)
        {
            // Rebinding replaces the material at once. The mesh cache is cleared and the materials
            // are reloaded only later, on the world context.
            InitFromHandle(node);

            if (this.Created)
            {
                // The work is posted rather than run inline, so it happens after the current
                // binding pass. Every sibling component then sees its new node before any of them
                // reloads.
                this.World.Context.Post(delegate (object x)
                {
                    // Clearing the cache makes the next GetColladaMeshes call rebuild it against
                    // the new node layout.
                    meshByMaterials = null;

                    // Give a chance to the other material components on the gameobject 

                    if (this == this.GameObject.GetComponent<MaterialComponent>())
                    {
                        // Only the first MaterialComponent on the game object runs this loop.
                        // Siblings still clear their own cache but do not trigger a second round
                        // of reloads.
                        foreach (var mat in this.GameObject.GetComponents<MaterialComponent>())
                        {
                            mat.LoadMaterial();
                        }
                    }
                }, null);
            }
        }

        public System.Collections.Generic.IEnumerable<string> GetPropertyNames()
        {
            // Only parameter names that start with an upper-case letter are offered as properties.
            // With no material or no technique parameters the result is an empty sequence.
            return material?.GetCurrentTechniqueParameters()?.Where(p => char.IsUpper(p[0])) ?? System.Linq.Enumerable.Empty<string>();
        }

        public System.Type GetPropertyType(string name)
        {
            // The type is null when there is no material. The IsAssignableFrom checks below then
            // fail, and null is returned.
            var type = material?.GetParameter(name).GetValueType();
            // Texture parameters are edited as their source file name, and Vector3 or Vector4
            // parameters whose name contains "color" in any case are edited as Color. For example,
            // "BaseColorTint" holding a Vector4 is reported as Color.
            if (typeof(Texture).IsAssignableFrom(type)) return typeof(string);
            if (typeof(Vector3).IsAssignableFrom(type) && name.IndexOf("color", System.StringComparison.OrdinalIgnoreCase) != -1) return typeof(Color);
            if (typeof(Vector4).IsAssignableFrom(type) && name.IndexOf("color", System.StringComparison.OrdinalIgnoreCase) != -1) return typeof(Color);
            return type;
        }

        public System.Collections.Generic.IEnumerable<System.Attribute> GetPropertyAttributes(string name)
        {
            // Every material parameter is grouped under "Parameters", even when no type-specific
            // attribute follows.
            yield return new System.ComponentModel.CategoryAttribute("Parameters");
            var type = material?.GetParameter(name).GetValueType();

            // The attribute follows the same mapping as GetPropertyType. ColorAttribute(false)
            // marks a three-component color and ColorAttribute(true) a color that carries alpha.
            if (typeof(Texture).IsAssignableFrom(type)) yield return new TextureAttribute();
            else if (typeof(Vector3).IsAssignableFrom(type) && name.IndexOf("color", System.StringComparison.OrdinalIgnoreCase) != -1) yield return new ColorAttribute(false);
            else if (typeof(Vector4).IsAssignableFrom(type) && name.IndexOf("color", System.StringComparison.OrdinalIgnoreCase) != -1) yield return new ColorAttribute(true);
        }

        public object GetPropertyValue(string name)
        {
            // A stored override takes precedence over the live material, so the value the user set
            // is returned even before the material exists.
            if (parameters.ContainsKey(name)) return parameters[name];
            if (material != null && material.HasParameter(name) == true) return GetParameterValue(name);
            return null;
        }

        public bool HasProperty(string name)
        {
            // Reports true when reflection finds no real member of that name. Such names are
            // served by this provider, which matches ProvidesAllUnknownProperties returning true.
            return new PropertyReference(this, name).MemberInfo == null;
        }

        public bool ProvidesAllUnknownProperties()
        {
            return true;
        }

        public void SetPropertyValue(string name, object value)
        {
            if (value != null)
            {
                // The value is stored before it is applied, so a later reload or OnCreate can
                // replay it.
                parameters[name] = value;
                SetParameterValue(name, value);
            }
            else
            {
                // A null value only drops the stored entry. The material keeps whatever value it
                // holds, but later reloads no longer re-apply the old override.
                parameters.Remove(name);
            }
        }

        public object GetParameterValue(string name)
        {
            // Unlike GetPropertyValue, this reads the material directly and has no null guard, so
            // callers must check that a material is loaded and has the parameter.
            var param = material.GetParameter(name);
            var obj = param.GetValueObject();

            var type = param.GetValueType();
            // Returns the texture's source file name, or null when the object is not a Texture.
            if (typeof(Texture).IsAssignableFrom(type)) return (obj as Texture)?.SourceFileName;
            if (typeof(Vector3).IsAssignableFrom(type) && name.IndexOf("color", System.StringComparison.OrdinalIgnoreCase) != -1)
            {
                // Material colors are stored in linear space, and the editor sees them in sRGB. A
                // Vector3 becomes an opaque color with alpha 1 before ToSrgbGamma is applied.
                var vector = (Vector3)obj;
                return new Color(vector.X, vector.Y, vector.Z, 1f).ToSrgbGamma();
            }
            if (typeof(Vector4).IsAssignableFrom(type) && name.IndexOf("color", System.StringComparison.OrdinalIgnoreCase) != -1)
            {
                var vector = (Vector4)obj;
                return new Color(vector.X, vector.Y, vector.Z, vector.W).ToSrgbGamma();
            }
            return obj;
        }

        private void SetParameterValue(string name, object value)
        {
            if (material != null)
            {
                // The main material is updated even before creation. Only the propagation to child
                // materials waits for OnCreate.
                ApplyParameter(material, name, value);
            }

            if (!Created)
            {
                // Children are found through the game object's mesh hierarchy, which is only
                // searched once the component is created. The flag lets OnCreate replay every
                // stored parameter instead.
                applyParametersOnCreate = true;
                return;
            }

            // Each same-named material on the collada meshes gets the value, so one component
            // drives all copies of its material.
            foreach (var child in GetChildMaterials())
            {
                ApplyParameter(child, name, value);
            }
        }

        private void ApplyParameter(Material material, string name, object value)
        {
            // The material parameter shadows the field, so this applies to whichever material is
            // passed in: the main one or a child.
            if (material == null) return;
            // Names starting with "!" are render states set as material properties, not shader
            // parameters. An unknown "!" name is ignored, and a value of the wrong type throws on
            // the cast.
            if (name.StartsWith("!", System.StringComparison.Ordinal))
            {
                switch (name)
                {
                    case "!DepthTestEnabled": material.DepthTestEnabled = (bool)value; return;
                    case "!DepthWriteEnabled": material.DepthWriteEnabled = (bool)value; return;
                    case "!CullMode": material.CullMode = (CullMode)value; return;
                    case "!Stencil": material.Stencil = (StencilMode)value; return;
                    case "!Blend": material.BlendMode = (BlendMode)value; return;
                    case "!SortByMaterial": material.UserData.SortByMaterial = (bool)value; return;
                }
                return;
            }

            var param = material.GetParameter(name);
            // A name the current technique does not define gives an invalid parameter and is
            // skipped, so overrides for other techniques stay in the dictionary without error.
            if (param.IsValid)
            {
                var type = param.GetValueType();
                // A texture parameter is set from a file name, so a value stored for it must be a
                // string.
                if (typeof(Texture).IsAssignableFrom(type)) param.SetTexture((string)value);
                else if (typeof(Vector3).IsAssignableFrom(type) && name.IndexOf("color", System.StringComparison.OrdinalIgnoreCase) != -1)
                {
                    // This is the reverse of GetParameterValue: the sRGB Color from the editor is
                    // converted to linear before the components are written.
                    var color = (Color)value;
                    color = color.ToLinearGamma();
                    param.SetValue(new Vector3(color.R, color.G, color.B));
                }
                else if (typeof(Vector4).IsAssignableFrom(type) && name.IndexOf("color", System.StringComparison.OrdinalIgnoreCase) != -1)
                {
                    var color = (Color)value;
                    color = color.ToLinearGamma();
                    param.SetValue(new Vector4(color.R, color.G, color.B, color.A));
                }
                else param.SetValueObject(value);
            }
        }

        private void ApplyParameters()
        {
            // The main material gets the overrides first, then each child material. Render-state
            // entries go to the children too.
            ApplyParameters(material);
            foreach (var child in GetChildMaterials())
            {
                ApplyParameters(child);
            }
        }

        private void ApplyParameters(Material material)
        {
            foreach (var kvp in parameters)
            {
                ApplyParameter(material, kvp.Key, kvp.Value);
            }
        }

        private void ApplyTechnique()
        {
            if (technique != null && material != null)
            {
                // The technique string is interned before assignment, and the main and child
                // materials receive the same interned instance.
                var internedTechnique = MoreReflection.Intern(technique);
                material.CurrentTechnique = internedTechnique;
                foreach (var child in GetChildMaterials())
                {
                    if (child != null)
                    {
                        child.CurrentTechnique = internedTechnique;
                    }
                }
            }
        }

        private void LoadMaterial()
        {
            // The old material is kept until the new one has copied its settings, and is then
            // unhooked and disposed. When the file is missing or fails to load, the old material
            // is still disposed and the field is cleared.
            var former = material;

            // A blank or non-existent file name skips loading. The old material is then released
            // below and material ends up null.
            if (string.IsNullOrWhiteSpace(fileName) == false && GlfStream.Exists(fileName))
            {
                material = Material.FromFile(fileName);
                if (material != null)
                {
                    material.DataChanged += Material_DataChanged;

                    if (former != null)
                    {
                        // The new material takes over the state of the one it replaces before the
                        // old one is released.
                        material.CopyFrom(former);
                    }
                }
            }

            if (former != null)
            {
                former.DataChanged -= Material_DataChanged;
                former?.Dispose();
                // This clears the field only when no new material was loaded, since material still
                // points to the disposed instance in that case.
                if (material == former) material = null;
                former = null;
            }

            if (this.Created)
            {
                // Order matters: the material is installed on the meshes first, then its technique
                // is set, then parameters are applied. Parameter lookup depends on the current
                // technique.
                ApplyMaterial();
                ApplyTechnique();
                ApplyParameters();
            }
            else
            {
                applyMaterialOnCreate = true;
                applyTechniqueOnCreate= true;
                applyParametersOnCreate = true;
            }

            // Raised on every reload, even a failed one, so editors re-query the parameter list
            // and types.
            PropertyProviderChanged?.Invoke(this, System.EventArgs.Empty);
        }

        protected override void OnCreate()
        {
            // When a mesh on the same game object already carries materials, the component adopts
            // the first one instead of its file. namedOverride is switched off, so ApplyMaterial
            // passes a null material name.
            var mesh = this.GameObject.GetComponent<MeshComponent>();
            if (mesh != null && mesh.MaterialCount > 0)
            {
                namedOverride = false;
                InitFromHandle(System.Linq.Enumerable.First(mesh.Materials).Handle);
            }

            // The deferred steps are replayed in the same order LoadMaterial uses: material,
            // technique, parameters. Each flag is cleared once its step has run.
            if (applyMaterialOnCreate)
            {
                ApplyMaterial();
                applyMaterialOnCreate = false;
            }

            if (applyTechniqueOnCreate)
            {
                ApplyTechnique();
                applyTechniqueOnCreate = false;
            }

            if (applyParametersOnCreate)
            {
                ApplyParameters();
                applyParametersOnCreate = false;
            }
        }

        private void Material_DataChanged()
        {
            // Any data change on the current material reloads it from fileName and re-applies
            // everything. InitFromHandle and LoadMaterial hook this handler.
            LoadMaterial();
        }

        private void ApplyMaterial()
        {
            if (material != null)
            {
                // First, override the collada root

                var colladaRoot = ColladaRoot;
                // With namedOverride on, the material's own name selects what to replace. After
                // OnCreate adopted a mesh material, null is passed instead.
                var matName = namedOverride ? material.Name : null;
                if (colladaRoot != null)
                {
                    colladaRoot.SetColladaMaterial(matName, material);
                }

                // Then, override all the material providers

                var cloned = false;
                // The first mesh receives the component's own material instance, and each further
                // mesh receives a fresh clone. Several meshes then do not share one material
                // object.
                foreach (var mesh in GetMeshes())
                {
                    if (mesh != null)
                    {
                        if (!cloned)
                        {
                            mesh.OverrideMaterial(matName, material, true);
                            cloned = true;
                        }
                        else
                        {
                            // The clone is disposed at the end of this using block, right after
                            // OverrideMaterial returns.
                            using (var cloneOfOriginalMaterial = material.Clone(true))
                            {
                                if (cloneOfOriginalMaterial != null)
                                {
                                    mesh.OverrideMaterial(matName, cloneOfOriginalMaterial, true);
                                }
                            }
                        }
                    }
                }
            }
        }

        private GameObject ColladaRoot
        {
            get
            {
                // The collada root is this game object if it is one, else its direct parent if
                // that is one, else null. Deeper ancestors are not searched.
                return
                    this.GameObject.IsColladaRoot() ? this.GameObject :
                    this.GameObject.Parent.IsColladaRoot() ? this.GameObject.Parent : null;
            }
        }

        private IEnumerable<IMaterialProvider> GetColladaMeshes(string name)
        {
            var root = ColladaRoot;
            if (root != null)
            {
                if (meshByMaterials == null)
                {
                    // Only objects whose declaring template's root is the collada template's last
                    // base are scanned. This limits the cache to the meshes that belong to this
                    // collada asset.
                    var declaringCollada = root.Template.LastBase();

                    meshByMaterials = new Dictionary<int, List<IMaterialProvider>>();
                    foreach (var meshProvider in root.EnumerateRecursively(o => o.Template != null && o.GetDeclaringTemplate().Root == declaringCollada)
                        .SelectMany(o => o.Components.OfType<IMaterialProvider>()))
                    {
                        foreach (var mat in meshProvider.Materials)
                        {
                            List<IMaterialProvider> providers;
                            // Providers are grouped by the hash of the material name. A provider
                            // with two materials of the same name is added twice to that list.
                            var hash = mat.Name.GetHashCode();
                            if (meshByMaterials.TryGetValue(hash, out providers) == false)
                            {
                                providers = meshByMaterials[hash] = new List<IMaterialProvider>();
                            }
                            providers.Add(meshProvider);
                        }
                    }
                    meshByMaterials.Values.ForEach(l => l.TrimExcess());
                }
                // The lookup uses the same string hash, so a material named "Skin" finds every
                // provider that had a "Skin" material when the cache was built.
                if (meshByMaterials.TryGetValue(name.GetHashCode(), out List<IMaterialProvider> found))
                {
                    return found;
                }
            }
            // With no collada root, or no match, the result is empty rather than null.
            return System.Linq.Enumerable.Empty<IMaterialProvider>();
        }

        private IEnumerable<IMaterialProvider> GetMaterialColladaMeshes()
        {
            // Needs a loaded material, since its name is read without a null check.
            var materialName = this.material.Name;
            // The lookup goes through the first MaterialComponent on the game object. All sibling
            // components therefore share its mesh cache.
            return this.GameObject.GetComponent<MaterialComponent>().GetColladaMeshes(materialName);
        }

        public System.Collections.Generic.IEnumerable<IMaterialProvider> GetMeshes()
        {
            // A material provider on the game object itself wins, and only that one is used. The
            // collada meshes are searched only when the object has none.
            var mesh = this.GameObject.Components.OfType<IMaterialProvider>().FirstOrDefault();
            if (mesh != null)
            {
                yield return mesh;
            }
            else
            {
                foreach (var child in GetMaterialColladaMeshes())
                {
                    yield return child;
                }
            }
        }

        public bool IsMaterialChild(Material mat)
        {
            // Materials are compared by native handle, so a separate managed wrapper of the same
            // material still counts as a child.
            return this.GetChildMaterials().Any(m => m.Handle == mat.Handle);
        }

        private IEnumerable<Material> GetChildMaterials()
        {
            if (material != null)
            {
                var materialName = material.Name;
                // Picks, from each collada mesh, only the materials whose name equals this
                // material's name. Those are the copies this component keeps in sync.
                return GetMaterialColladaMeshes().SelectMany(mesh => mesh.Materials.Where(mat => mat.Name == materialName));
            }
            return System.Linq.Enumerable.Empty<Material>();
        }

        [FileName("Effect Library", "*.bdae")]
        public string FileName
        {
            get { return fileName; }
            set
            {
                // Assigning the same file name again does nothing. Any other value, including
                // null, triggers a full reload.
                if (fileName != value)
                {
                    fileName = value;
                    LoadMaterial();
                }
            }
        }

        [Choice("TechniqueNames")]
        public string Technique
        {
            // An explicit technique choice wins. Otherwise the loaded material's current technique
            // is shown, or null with no material.
            get { return technique ?? material?.CurrentTechnique; }
            set
            {
                // The setter also runs when the stored name matches but the material's current
                // technique differs, for example after a reload restored the file's default.
                // Setting it again reapplies it.
                if (this.technique != value || material?.CurrentTechnique != value)
                {
                    this.technique = value;

                    if (this.Created)
                    {
                        ApplyTechnique();
                    }
                    else
                    {
                        this.applyTechniqueOnCreate = true;
                    }

                    PropertyProviderChanged?.Invoke(this, System.EventArgs.Empty);
                }
            }
        }

        [System.ComponentModel.Category("Render States")]
        public CullMode CullMode
        {
            // Without a material, the stored override is returned, or CullNothing when none is
            // stored. The other render-state getters follow the same pattern with their own
            // defaults.
            get { return material != null ? material.CullMode : GetSafeValue<CullMode>("!CullMode", CullMode.CullNothing); }
            set
            {
                // The value is stored under the "!" key used by ApplyParameter, so it is replayed
                // like any shader parameter.
                parameters["!CullMode"] = value;
                SetParameterValue("!CullMode", value);
            }
        }

        [System.ComponentModel.Category("Render States")]
        [TemplateIgnore(true)]
        public bool Advanced { get; set; }

        [System.ComponentModel.Category("Render States")]
        [VisibleIf("Advanced")]
        public bool DepthTestEnabled
        {
            get { return material != null ? material.DepthTestEnabled : GetSafeValue<bool>("!DepthTestEnabled", false); }
            set
            {
                parameters["!DepthTestEnabled"] = value;
                SetParameterValue("!DepthTestEnabled", value);
            }
        }

        [System.ComponentModel.Category("Render States")]
        [VisibleIf("Advanced")]
        public bool DepthWriteEnabled
        {
            get { return material != null ? material.DepthWriteEnabled : GetSafeValue<bool>("!DepthWriteEnabled", false); }
            set
            {
                parameters["!DepthWriteEnabled"] = value;
                SetParameterValue("!DepthWriteEnabled", value);
            }
        }

        [System.ComponentModel.Category("Render States")]
        [VisibleIf("Advanced")]
        public StencilMode Stencil
        {
            get { return material != null ? material.Stencil : GetSafeValue<StencilMode>("!Stencil", StencilMode.Default); }
            set
            {
                parameters["!Stencil"] = value;
                SetParameterValue("!Stencil", value);
            }
        }

        [System.ComponentModel.Category("Render States")]
        [VisibleIf("Advanced")]
        public BlendMode Blend
        {
            get { return material != null ? material.BlendMode : GetSafeValue<BlendMode>("!Blend", BlendMode.Opaque); }
            set
            {
                parameters["!Blend"] = value;
                SetParameterValue("!Blend", value);
            }
        }

        [System.ComponentModel.Category("Transparent Batching Optimization")]
        public bool SortByMaterial
        {
            // This flag lives on the material's user data, not on a render state, but it is stored
            // and replayed the same way.
            get { return material != null ? material.UserData.SortByMaterial : GetSafeValue<bool>("!SortByMaterial", false); }
            set
            {
                parameters["!SortByMaterial"] = value;
                SetParameterValue("!SortByMaterial", value);
            }
        }

        private T GetSafeValue<T>(string name, T defaultValue)
        {
            object value;
            if (!parameters.TryGetValue(name, out value))
            {
                return defaultValue;
            }
            // A stored value of a different type makes this cast throw. The setters above always
            // store the matching enum or bool.
            return (T)value;
        }

        public Material Material
        {
            get { return material; }
        }

        public event System.EventHandler PropertyProviderChanged;

        private Dictionary<string, string> TechniqueNames
        {
            // Maps each technique name to itself, giving the Choice editor on Technique its
            // options. With no material the map is empty.
            get { return material?.Techniques.ToDictionary(t => t) ?? new Dictionary<string, string>(); }
        }


        private Material material;
        private string fileName, technique;

        #region " Fast Access "

        void IFastAccess.SetFastValue(int token, int level, object value)
        {
            // A non-zero level means the token belongs to a base class: the level is lowered by
            // one and the write is passed to FastWrite. __EndAccess__ runs only when the base
            // accepted it.
            if (level != 0)
            {
                if (base.FastWrite(token, level - 1, value)) __EndAccess__(token, value);
            }
            else
            {
                switch (token)
                {
                    // Tokens 11, 21 and 22 name read-only members (ColladaRoot, Material,
                    // TechniqueNames), so writes to them are silently ignored.
                    case 11: break;
                    case 21: break;
                    case 22: break;
                    // Tokens 1 to 10 write fields directly and skip every side effect, while
                    // tokens 12 to 20 go through the property setters. Setting token 12, for
                    // example, reloads the file.
                    case 1: applyMaterialOnCreate = (bool)value; __EndAccess__(token, value); break;
                    case 2: applyTechniqueOnCreate = (bool)value; __EndAccess__(token, value); break;
                    case 3: applyParametersOnCreate = (bool)value; __EndAccess__(token, value); break;
                    case 4: meshByMaterials = (Dictionary<int, List<IMaterialProvider>>)value; __EndAccess__(token, value); break;
                    case 5: fileName = (string)value; __EndAccess__(token, value); break;
                    case 6: PropertyProviderChanged = (System.EventHandler)value; __EndAccess__(token, value); break;
                    case 7: technique = (string)value; __EndAccess__(token, value); break;
                    case 8: material = (Material)value; __EndAccess__(token, value); break;
                    case 9: parameters = (Dictionary<string, object>)value; __EndAccess__(token, value); break;
                    case 10: namedOverride = (bool)value; __EndAccess__(token, value); break;
                    case 12: FileName = (string)value; __EndAccess__(token, value); break;
                    case 13: Technique = (string)value; __EndAccess__(token, value); break;
                    case 14: CullMode = (CullMode)value; __EndAccess__(token, value); break;
                    case 15: Advanced = (bool)value; __EndAccess__(token, value); break;
                    case 16: DepthTestEnabled = (bool)value; __EndAccess__(token, value); break;
                    case 17: DepthWriteEnabled = (bool)value; __EndAccess__(token, value); break;
                    case 18: Stencil = (StencilMode)value; __EndAccess__(token, value); break;
                    case 19: Blend = (BlendMode)value; __EndAccess__(token, value); break;
                    case 20: SortByMaterial = (bool)value; __EndAccess__(token, value); break;
                    // Any token not mapped in FastToken is rejected with an exception naming it.
                    default: throw new FastAccessException(token);
                }
            }
        }

        object IFastAccess.GetFastValue(int token, int level)
        {
            if (level != 0)
            {
                // As in SetFastValue, a non-zero level passes the read to the base class at one
                // level lower.
                return base.FastRead(token, level - 1);
            }
            else
            {
                switch (token)
                {
                    case 1: return applyMaterialOnCreate;
                    case 2: return applyTechniqueOnCreate;
                    case 3: return applyParametersOnCreate;
                    case 4: return meshByMaterials;
                    case 5: return fileName;
                    case 6: return PropertyProviderChanged;
                    case 7: return technique;
                    case 8: return material;
                    case 9: return parameters;
                    case 10: return namedOverride;
                    case 11: return ColladaRoot;
                    case 12: return FileName;
                    case 13: return Technique;
                    case 14: return CullMode;
                    case 15: return Advanced;
                    case 16: return DepthTestEnabled;
                    case 17: return DepthWriteEnabled;
                    case 18: return Stencil;
                    case 19: return Blend;
                    case 20: return SortByMaterial;
                    case 21: return Material;
                    case 22: return TechniqueNames;
                    default: throw new FastAccessException(token);
                }
            }
        }

        /// <summary>
        /// Built on the first FastToken call and kept for the life of the process.
        /// </summary>
        private static Dictionary<FastTokenKey, int> __FastAccessMap = null;

        /// <summary>
        /// The Synchronized attribute takes a lock for this static method, so two threads cannot
        /// both build the map.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        protected static new int FastToken(FastTokenKey fastTokenKey, int level)
        {
            if (__FastAccessMap == null)
            {
                // The capacity of 22 matches the entries below, one per token from 1 to 22.
                __FastAccessMap = new Dictionary<FastTokenKey, int>(22);
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "applyMaterialOnCreate")] = 1;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "applyTechniqueOnCreate")] = 2;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "applyParametersOnCreate")] = 3;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "meshByMaterials")] = 4;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "fileName")] = 5;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "PropertyProviderChanged")] = 6;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "technique")] = 7;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "material")] = 8;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "parameters")] = 9;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "namedOverride")] = 10;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "ColladaRoot")] = 11;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "FileName")] = 12;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "Technique")] = 13;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "CullMode")] = 14;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "Advanced")] = 15;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "DepthTestEnabled")] = 16;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "DepthWriteEnabled")] = 17;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "Stencil")] = 18;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "Blend")] = 19;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "SortByMaterial")] = 20;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "Material")] = 21;
                __FastAccessMap[new FastTokenKey("[Ixtarex.Engine.dll]Ixtarex.Engine.MaterialComponent", "TechniqueNames")] = 22;
            }
            int token;
            if (!__FastAccessMap.TryGetValue(fastTokenKey, out token))
            {
                // A key this class does not know is passed to Component.FastToken with the level
                // raised by one. This is how tokens for base-class members carry a non-zero level.
                token = Component.FastToken(fastTokenKey, level + 1);
            }
            else
            {
                // The level sits above bit 24 and the token number in the low bits. For example,
                // token 8 at level 1 gives 8 | 16777216 = 16777224, and the getters and setters
                // above see level 1 and forward to the base.
                token = token | (level << 24);
            }
            return token;
        }

        #endregion

    }
}
