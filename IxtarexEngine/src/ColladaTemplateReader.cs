/*
 * Builds a template tree from a Collada file: the constructor loads the file into a
 * ColladaDatabase, and the first ReadDefaultTemplate call walks its nodes recursively. Game-object
 * nodes become GameObject templates, other nodes become component templates, and each is tagged
 * with its ColladaUID annotation. Material components found at the top level are gathered under a
 * Materials child of the root. For material nodes, the static ReadMaterial hook, by default the
 * PBR reader, supplies a base template that derives from one of two shared PBR templates and picks
 * up normal and Rome textures found next to the base color file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Ixtarex.Templates;
using Ixtarex.Util;
using Ixtarex.Logs;

namespace Ixtarex.Engine
{
	public class ColladaTemplateReader : Ixtarex.Templates.TemplateReader
	{
		/// <summary>
		/// Null when no application or game definition is running, in which case game-object nodes
		/// are not post-processed.
		/// </summary>
		ColladaSettingsComponent colladaSettingsComponent;
		/// <summary>
		/// The read collada database, that will be converted to a template
		/// </summary>
		ColladaDatabase collada;
		/// <summary>
		/// the template version of the Collada database
		/// </summary>
		TObject template;
		string sourceName;

		[PreserveAttribute]
		public ColladaTemplateReader( string fileName, List<String> excludeLayers )
		{
			// Existence is checked through GlfStream, and a missing file throws before any loading
			// starts.
			if( !GlfStream.Exists( fileName ) )
			{
				throw new FileNotFoundException( fileName );
			}

			collada = ColladaDatabase.FromFile( fileName, null );
			sourceName = fileName;
			colladaSettingsComponent = GameApplication.Instance != null && GameApplication.Instance.GameDefinition != null ? GameApplication.Instance.GameDefinition.GetComponent<ColladaSettingsComponent>() : null;
			
		}

		public override TObject ReadDefaultTemplate ()
		{	
			// The tree is built on the first call; every later call returns that same instance.
			if( template == null )
			{
				LoadTemplate();
			}

			return template;
		}

		private void LoadTemplate()
		{
			this.template = new TObject();
			this.template.SourceName = sourceName;
			this.template.Name = new TName("default", TNameType.Node );
			this.template.SetAnnotation( "ColladaUID", "$default");
			this.template.DeclaredType = "GameObject";
			
			// The Materials GameObject is created on the first top-level material, so a file
			// without top-level materials gets no such child.
			TName materialsContainerName = TName.ChildName("Materials");
			if (collada != null)
			{
				foreach (var node in collada.Children)
				{
					TNode outputNode = ReadObject(node);

					// Only top-level materials are regrouped; materials nested inside game objects
					// stay where ReadGameObjectNode places them.
					if (outputNode.DeclaredType == "MaterialComponent")
					{
						TNode materialsContainer = this.template.Node(materialsContainerName);
						if (materialsContainer == null)
						{
							materialsContainer = GetGameObjectNode();
							materialsContainer.Name = materialsContainerName;
							this.template.Add(materialsContainer, true);
						}

						materialsContainer.Add(outputNode, true);
					}
					else
					{
						this.template.Add(outputNode, true);
					}
				}
			}
		}

		TObject ReadObject(ColladaDatabaseNode node)
		{
			// Recursion happens through ReadGameObjectNode, which calls back here for each child,
			// so the output mirrors the database hierarchy.
			if (node.Type == SceneNodeType.GameObject)
			{
				return ReadGameObjectNode(node);
			}
			else
			{
				return ReadComponentNode(node);
			}
		}
		
		TObject GetGameObjectNode ()
		{
			return new TObject
			{
				DeclaredType = "GameObject"
			};
		}


		TObject ReadGameObjectNode(ColladaDatabaseNode node)
		{
			TObject obj = GetGameObjectNode();
			obj.Name = new TName(node.Name, TNameType.Quoted );
			obj.SetAnnotation("ColladaUID", node.UID);
			
			foreach (var childNode in node.Children)
			{
				obj.Add(ReadObject(childNode), true);
			}

			// Name segments are compared exactly: door_snap_01 splits into door, snap and 01 and
			// gets a SnapComponent, while snapper or door_Snap does not.
			if ( System.Linq.Enumerable.Any( node.Name.Split('_'), x => x.Equals("snap") ) )
			{
				obj.Add( GetComponentNode(typeof(SnapComponent)), true );
			}

            // Runs after the children and any SnapComponent are added, so the settings component
            // sees the finished node.
            if (colladaSettingsComponent != null)
            {
                colladaSettingsComponent.ProcessNode(obj, node);
            }

			return obj;
		}
		
		TObject GetComponentNode(Type type)
		{
			return new TObject 
			{
				DeclaredType = type.Name, 
				Name = new TName( Component.GetDefaultName(type), TNameType.Quoted )
			};
		}

		TObject ReadComponentNode(ColladaDatabaseNode node)
		{
			// The name starts as the component type's default and is replaced by the node name
			// only when that is non-empty.
			TObject obj = GetComponentNode(GameObject.ComponentTypeFromNodeType(node.Type));
			if (!string.IsNullOrEmpty(node.Name))
			{
				obj.Name = new TName(node.Name, TNameType.Quoted);
			}

			obj.SetAnnotation("ColladaUID", node.UID);

			// When ReadMaterial returns null, as the PBR reader does for non-default materials,
			// the component is left without a base material.
			if (node.Type == SceneNodeType.MaterialComponent && ReadMaterial != null )
			{
				var material = collada.GetMaterial(node.UID);
				var templateMaterial = ReadMaterial( material );
				if (templateMaterial != null)
				{
					obj.DeclaredBase = templateMaterial;
				}
			}

			return obj;
		}


		public override IEnumerable<string> GetLayerNames ()
		{
			return System.Linq.Enumerable.Empty<string>();
		}

		internal static string FindPathFromBaseColor(string baseColor, string suffix)
		{
			if (string.IsNullOrEmpty(baseColor))
			{
				return null;
			}

			string ext = Path.GetExtension(baseColor);
			string candidate = baseColor;
			// Strips one trailing underscore segment per pass and tries the rest plus suffix plus
			// the original extension; for tex/wall_albedo_d.png and _nm it tries
			// tex/wall_albedo_nm.png, then tex/wall_nm.png, then returns null.
			int i = candidate.LastIndexOf('_');
			while (i != -1)
			{
				candidate = candidate.Substring(0, i);
				string checknm = candidate + suffix + ext;
				if (GlfStream.Exists(checknm))
				{
					return checknm;
				}
				
				i = candidate.LastIndexOf('_');
			}

			return null;
		}
		
		/// <summary>
		/// Slot 0 holds the opaque PBR base and slot 1 the alpha variant; both are built once and
		/// shared by every material template.
		/// </summary>
		private static TObject[] baseMaterialPBR = new TObject[2];

		static TObject GetBaseMaterialPBR(bool alpha)
		{
			// Locking on the shared array lets concurrent readers build each base template only
			// once.
			lock (baseMaterialPBR)
			{
				if (baseMaterialPBR[0] == null)
				{
					baseMaterialPBR[0] = new TObject(new TName("PBR", TNameType.Node));
					baseMaterialPBR[0].Add(new TValue(TName.PropertyName("FileName"), "Shaders/Engine/Environment.bdae"), true);
					baseMaterialPBR[0].Add(new TValue(TName.PropertyName("Technique"), "Default"), true);
					baseMaterialPBR[0].Add(new TValue(TName.PropertyName("BaseColor"), Texture.MakeName ("Texture2D", Color.Grey, false)), true);
					baseMaterialPBR[0].Add(new TValue(TName.PropertyName("NormalMap"), Texture.MakeName("Texture2D", Color.DefaultNormal, false)), true);
					baseMaterialPBR[0].Add(new TValue(TName.PropertyName("Rome"), Texture.MakeName("Texture2D", new Color(1,1,0,0), false ) ), true);
					string texType = Texture2DArray.Enabled ? "Texture2DArray" : "Texture2D";
					baseMaterialPBR[0].Add(new TValue(TName.PropertyName("lightMap"), Texture.MakeName(texType, Color.White, false)), true);
					baseMaterialPBR[0].Add(new TValue(TName.PropertyName("lightMapDir"), Texture.MakeName(texType, new Color(0.5f, 1,0.5f,0), false)), true);

					// Under the null driver the global brdfTable and envMap parameters are not set
					// up; when they already hold a texture, it is left in place.
					if (GameApplication.Instance.IsNullDriver() == false)
					{
						var material = Material.AddGlobalParameter("brdfTable", typeof(Texture2D));
						if (material.GetTexture() == null)
						{
							using (var brdfTable = Texture.FromFile("Shaders/Engine/brdf_lut.ktx", Texture.CreateOptions.None))
							{
								brdfTable.WrapMode = TextureWrap.Clamp;
								material.SetValue(brdfTable);
							}
						}

						var envMapMaterial = Material.AddGlobalParameter("envMap", typeof(TextureCube));
						if (envMapMaterial.GetTexture() == null)
						{
							using (var envMap = TextureCube.FromSolidColor(Color.White))
							{
								envMapMaterial.SetValue(envMap);
							}
						}
					}
				}

				if (baseMaterialPBR[1] == null)
				{
					baseMaterialPBR[1] = new TObject(new TName("PBRAlpha", TNameType.Node));
					// PBRAlpha inherits every property from PBR and overrides only Technique.
					baseMaterialPBR[1].DeclaredBase = baseMaterialPBR[0];
					baseMaterialPBR[1].Add(new TValue(TName.PropertyName("Technique"), "Alpha"), true);
				}
			}
			return baseMaterialPBR[alpha ? 1 : 0];
		}

		private static TObject ReadMaterialPBR(ColladaMaterial material)
		{   
			// Non-default materials get no template, which leaves ReadComponentNode's component
			// without a base.
			if (!material.IsDefault)
			{
				return null;
			}

			TObject templateMaterial = new TObject(new TName(material.Name, TNameType.Node));
			templateMaterial.DeclaredBase = GetBaseMaterialPBR(material.Alpha);

			// BaseColor is overridden only when its file exists; otherwise the grey texture from
			// the base template applies.
			if (!string.IsNullOrEmpty(material.BaseColor) && GlfStream.Exists(material.BaseColor) )
			{
				templateMaterial.Add(new TValue(TName.PropertyName("BaseColor"), material.BaseColor), true);
			}
			
			// Normal and Rome maps are searched for beside the base color with the suffixes _nm
			// and _rom, using the name trimming in FindPathFromBaseColor.
			string nm = FindPathFromBaseColor(material.BaseColor, "_nm");
			if (!string.IsNullOrEmpty( nm ) && GlfStream.Exists(nm))
			{
				templateMaterial.Add(new TValue(TName.PropertyName("NormalMap"), nm), true);
			}
			
			string rome = FindPathFromBaseColor(material.BaseColor, "_rom");
			if (!string.IsNullOrEmpty(rome) && GlfStream.Exists(rome))
			{
				templateMaterial.Add(new TValue(TName.PropertyName("Rome"), rome), true);
			}
			return templateMaterial;
		}

		/// <summary>
		/// Settable hook used by ReadComponentNode; assigning null turns off base material lookup,
		/// and a replacement may return null to leave a material without a base.
		/// </summary>
		public static Func<ColladaMaterial, TObject> ReadMaterial = ReadMaterialPBR;
	}
}
