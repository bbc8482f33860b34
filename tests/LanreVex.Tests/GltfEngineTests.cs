/*
 * Checks the GLTFEngine library against a sample document built in code. It covers saving as
 * separate, embedded and binary glTF and loading back, the binary layout, and image handling. It
 * also covers model and geometry transforms, merging, cloning, equality and the refusal of bad
 * input. Every test works in its own temporary folder, made in the constructor and deleted in
 * Dispose. BuildDocument supplies the sample document, and Save and Load dispose the writer and
 * reader before a test inspects the files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GLTFEngine;
using GLTFEngine.Enums;
using GLTFEngine.IO;
using GLTFEngine.Primitives;
using GLTFEngine.Primitives.Animation;
using GLTFEngine.Primitives.CameraPrimitives;
using GLTFEngine.Primitives.MaterialPrimitives;
using GLTFEngine.Primitives.MemoryManagment;
using GLTFEngine.Primitives.MeshPrimitives;
using Newtonsoft.Json;
using Xunit;
using Sampler = GLTFEngine.Primitives.MaterialPrimitives.Sampler;

namespace LanreVex.Tests
{
    public class GltfEngineTests : IDisposable
    {
        /// <summary>
        /// Image bytes written out as texture.png. The tests only compare them byte for byte after
        /// writing or loading.
        /// </summary>
        private static readonly byte[] Png = { 137, 80, 78, 71, 13, 10, 26, 10, 1, 2, 3, 4 };
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "gltf-tests-" + Guid.NewGuid());

        public GltfEngineTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        [Theory]
        [InlineData("full.gltf", GltfTypes.Gltf)]
        [InlineData("full-embedded.gltf", GltfTypes.Embedded)]
        [InlineData("full.glb", GltfTypes.Glb)]
        public void SavedDocumentLoadsBackEqual(string fileName, GltfTypes type)
        {
            GltfDocument document = BuildDocument();
            // The expected document repeats this shift but not the second Build or the empty
            // Scene. So the equality check passes only if those leave nothing that Equals sees
            // after loading.
            document.ShiftGeometry(new Vector3(0, 0, 1));
            document.Build();
            document.Scenes.Add(new Scene());
            document.Samplers.AddRange(new[] { new Sampler(null, null, WrapEnum.CLAMP_TO_EDGE, WrapEnum.MIRRORED_REPEAT), new Sampler() });
            WriteResult result = Save(document, fileName, type);

            GltfDocument loaded = Load(result.PathToDocument);
            GltfDocument expected = BuildDocument();
            expected.ShiftGeometry(new Vector3(0, 0, 1));
            expected.Samplers.AddRange(new[] { new Sampler(null, null, WrapEnum.CLAMP_TO_EDGE, WrapEnum.MIRRORED_REPEAT), new Sampler() });

            Assert.Equal(Path.Combine(_folder, fileName), result.PathToDocument);
            // Only the separate form writes its buffer to a .bin file, named after the document.
            Assert.Equal(type == GltfTypes.Gltf, File.Exists(Path.Combine(_folder, "full.bin")));
            Assert.True(loaded.Equals(expected));
            Primitive primitive = loaded.Meshes[0].Primitives[0];
            Assert.Equal(new Triangle(0, 2, 3), primitive.Triangles[1]);
            Assert.Equal(new Vector4(1, 0, 0, 0), primitive.MeshAttributes.Joints_0[0]);
            // Morph target positions were built as i * 0.25, so index 2 is 0.5. ShiftGeometry's
            // (0, 0, 1) is expected to leave them unmoved.
            Assert.Equal(new Vector3(0, 0, 0.5f), primitive.MeshTargets[0].PositionPoints[2]);
            Assert.Equal(new float[] { 0, 1 }, loaded.Animations[0].Samplers[0].InputValues);
            // Index 12 of the column-major 4x4 skin matrix is the X translation, built as 2.
            Assert.Equal(2f, loaded.Skins[0].Matrices[0][12]);
            Assert.Equal("LanreVex", loaded.Extras.GetPropertyByName("source"));
            // The sampler made with no arguments should load with both wrap modes set to REPEAT.
            Assert.Equal((WrapEnum.REPEAT, WrapEnum.REPEAT), (loaded.Samplers[1].WrapS, loaded.Samplers[1].WrapT));
        }

        [Fact]
        public void OneByteJointsAndNormalizedColorsAreRead()
        {
            // Eight bytes. Accessor 0 reads the first four as unsigned bytes (componentType 5121)
            // for JOINTS_0. Accessor 1 reads the last four from byteOffset 4 as normalized colors.
            string buffer = Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 255, 0, 51, 255 });
            string gltf = Path.Combine(_folder, "bytes.gltf");
            File.WriteAllText(gltf, "{ \"asset\": { \"version\": \"2.0\" }, \"meshes\": [ { \"primitives\": [ { \"attributes\": { \"JOINTS_0\": 0, \"COLOR_0\": 1 } } ] } ], " +
                                    "\"accessors\": [ { \"bufferView\": 0, \"componentType\": 5121, \"count\": 1, \"type\": \"VEC4\" }, " +
                                    "{ \"bufferView\": 0, \"byteOffset\": 4, \"componentType\": 5121, \"normalized\": true, \"count\": 1, \"type\": \"VEC4\" } ], " +
                                    "\"bufferViews\": [ { \"buffer\": 0, \"byteLength\": 8 } ], " +
                                    $"\"buffers\": [ {{ \"byteLength\": 8, \"uri\": \"data:application/octet-stream;base64,{buffer}\" }} ] }}");

            MeshAttributes attributes = Load(gltf).Meshes[0].Primitives[0].MeshAttributes;

            Assert.Equal(new Vector4(1, 2, 3, 4), attributes.Joints_0.Single());
            // Normalized unsigned bytes are divided by 255: 255 gives 1, 0 gives 0 and 51 gives
            // 0.2. The joints are not normalized, so they stay 1, 2, 3, 4.
            Assert.Equal(new Vector4(1, 0, 0.2f, 1), attributes.Colors_0.Single());
        }

        [Fact]
        public void GlbHeaderAndChunksAreAlignedAndImagesArePacked()
        {
            string pngPath = Path.Combine(_folder, "texture.png");
            File.WriteAllBytes(pngPath, Png);

            Save(BuildDocument(pngPath), "textured.glb", GltfTypes.Glb);

            byte[] glb = File.ReadAllBytes(Path.Combine(_folder, "textured.glb"));
            // GLB layout: a 12-byte header whose bytes 8 to 11 hold the total file length. Then
            // come the JSON chunk's length at 12 with its data from 20, and the binary chunk's
            // length at 20 + jsonLength.
            Assert.Equal(0x46546C67u, BitConverter.ToUInt32(glb, 0));
            Assert.Equal((uint)glb.Length, BitConverter.ToUInt32(glb, 8));
            int jsonLength = BitConverter.ToInt32(glb, 12);
            int binLength = BitConverter.ToInt32(glb, 20 + jsonLength);
            Assert.Equal(0, jsonLength % 4);
            Assert.Equal(0, binLength % 4);
            // The 12-byte header plus two 8-byte chunk headers make 28 bytes, so the file is 28 +
            // jsonLength + binLength long.
            Assert.Equal(glb.Length, 28 + jsonLength + binLength);
            // The JSON chunk is expected to end in a space, used as padding to a 4-byte boundary.
            Assert.Equal((byte)' ', glb[20 + jsonLength - 1]);
            // The image must come back from the binary chunk with its exact bytes.
            Assert.Equal(Png, Load(Path.Combine(_folder, "textured.glb")).Images[0].ImageContent);
        }

        [Fact]
        public void ImagesAreWrittenToTexturesOrEmbeddedAsDataUris()
        {
            string pngPath = Path.Combine(_folder, "texture.png");
            File.WriteAllBytes(pngPath, Png);

            WriteResult external = Save(BuildDocument(pngPath), "external.gltf", GltfTypes.Gltf);
            Save(BuildDocument(pngPath), "embedded.gltf", GltfTypes.Embedded);
            string embeddedJson = Path.Combine(_folder, "embedded.gltf");
            // Puts an extras object before the data URI, so the reader must still find the uri.
            // The Replace only matches the writer's indented "uri": "data:image spacing.
            File.WriteAllText(embeddedJson, File.ReadAllText(embeddedJson).Replace("\"uri\": \"data:image", "\"extras\": { \"note\": 1 }, \"uri\": \"data:image"));

            // The separate form copies images to a Textures folder as image01.png and refers to
            // them by that relative path.
            Assert.Equal(Path.Combine(_folder, "Textures", "image01.png"), external.PathsToTextures.Single());
            Assert.Equal(Png, File.ReadAllBytes(external.PathsToTextures[0]));
            Assert.Contains("\"Textures/image01.png\"", File.ReadAllText(external.PathToDocument));
            Image embedded = Load(Path.Combine(_folder, "embedded.gltf")).Images[0];
            Assert.Equal("data:image/png;base64," + Convert.ToBase64String(Png), embedded.Uri);
        }

        [Fact]
        public void ModelAndGeometryTransformsApplyToRootNodesAndPositions()
        {
            GltfDocument document = BuildDocument();

            document.ShiftModel(new Vector3(1, 2, 3));
            document.ScaleModel(new Vector3(2, 2, 2));
            // Scales multiply: 2 * 3 gives 6 on each axis.
            document.ScaleModel(new Vector3(3, 3, 3));
            document.RotateModel(new Vector4(0, 0, 1, 1));
            // Each quaternion normalizes to a 90° turn, first about Z and then about X. Their
            // Hamilton product, first times second, is (0.5, 0.5, 0.5, 0.5), which is compared to
            // six places.
            document.RotateModel(new Vector4(1, 0, 0, 1));
            document.ShiftGeometry(new Vector3(1, 0, 0));
            document.ScaleGeometry(new Vector3(2, 1, 1));
            document.RotateGeometry(Math.PI / 2, AxisTypes.Z);
            document.RotateGeometry(Math.PI / 2, AxisTypes.X);

            Node root = document.Nodes[0];
            Assert.Equal(new double[] { 1, 2, 3 }, root.Translation);
            Assert.Equal(new double[] { 6, 6, 6 }, root.Scale);
            Assert.All(root.Rotation, component => Assert.Equal(0.5, component, 6));
            // Only the root node carries the model transform; the mesh node keeps no translation.
            Assert.Null(document.Nodes[1].Translation);
            // Vertex 1 starts at (1, 0, 0). It is shifted to (2, 0, 0), scaled to (4, 0, 0),
            // turned about Z to (0, 4, 0) and turned about X to (0, 0, 4).
            Assert.Equal(new Vector3(0, 0, 4), document.Meshes[0].Primitives[0].MeshAttributes.Positions[1]);
        }

        [Fact]
        public void MatrixNodesAreTransformedThroughTheirMatrix()
        {
            GltfDocument document = BuildDocument();
            // A node given a matrix (uniform scale 2) has no separate translation to shift.
            document.Nodes[0].Matrix = new double[] { 2, 0, 0, 0, 0, 2, 0, 0, 0, 0, 2, 0, 0, 0, 0, 1 };

            document.ShiftModel(new Vector3(5, 6, 7));

            // The shift lands in elements 12 to 14, the translation of the column-major matrix.
            Assert.Equal(new double[] { 5, 6, 7 }, document.Nodes[0].Matrix.Skip(12).Take(3));
        }

        [Fact]
        public void MergeRemapsIndicesAndSharesEqualMaterialsAndImages()
        {
            string pngPath = Path.Combine(_folder, "texture.png");
            File.WriteAllBytes(pngPath, Png);
            GltfDocument first = BuildDocument(pngPath);
            GltfDocument second = BuildDocument(pngPath);
            // Second gets a third material named Other; both documents use the same image file.
            second.Materials.Add(Material.CreateBuilder().SetNameOfMaterial("Other"));

            GltfDocument merged = new Merger().Merge(first, second, new Vector3(10, 0, 0), null, null);

            Assert.Equal(2, merged.Meshes.Count);
            // Red is equal in both documents and kept once. First's textured material stays at 1.
            // Second's textured material has its texture index changed to 1, so it is added at 2,
            // and Other follows at 3.
            Assert.Equal(new[] { "Red", null, null, "Other" }, merged.Materials.Select(material => material.Name));
            Assert.Equal(1, merged.Materials[2].BaseTexture.Index);
            // The two images are equal, so one is kept and second's texture points to image 0.
            // Second's sampler is appended at index 1.
            Assert.Single(merged.Images);
            Assert.Equal(0, merged.Textures[1].ImageIndex);
            Assert.Equal(1, merged.Textures[1].SamplerIndex);
            // Second's skin had no skeleton, so -1 is kept rather than offset.
            Assert.Equal(-1, merged.Skins[1].Skeleton);
            // Second's nodes follow first's, so every node index from second is raised by
            // first.Nodes.Count. This covers its root, the child, the animation target and the
            // skin joint.
            Assert.Equal(new[] { 0, first.Nodes.Count }, merged.Scenes[0].Nodes);
            Node secondRoot = merged.Nodes[first.Nodes.Count];
            // The merge offset becomes the second root's translation.
            Assert.Equal(new double[] { 10, 0, 0 }, secondRoot.Translation);
            Assert.Equal(first.Nodes.Count + 1, secondRoot.Children[0]);
            Assert.Equal(1, merged.Nodes[first.Nodes.Count + 1].MeshIndex);
            Assert.Equal(first.Nodes.Count + 1, merged.Animations[1].Channels[0].Target.Node);
            Assert.Equal(new[] { first.Nodes.Count + 1 }, merged.Skins[1].Joints);
        }

        [Fact]
        public void CloneIsDeep()
        {
            GltfDocument document = BuildDocument();
            document.Textures.Add(new Texture());
            // The image gets a buffer view and a MIME type so the test can check that the clone
            // copies them.
            document.Images.Add(new Image { BufferView = 0, MimeType = MimeTypes.image_png });

            GltfDocument clone = document.Clone();
            clone.Meshes[0].Primitives[0].MeshAttributes.Positions[0] = new Vector3(9, 9, 9);
            clone.Nodes[0].Children.Add(7);

            // Changing the clone's positions and children must leave the original untouched.
            Assert.True(document.Clone().Equals(document));
            Assert.Equal(new Vector3(0, 0, 0), document.Meshes[0].Primitives[0].MeshAttributes.Positions[0]);
            Assert.DoesNotContain(7, document.Nodes[0].Children);
            Assert.Equal((0, MimeTypes.image_png), (clone.Images[0].BufferView, clone.Images[0].MimeType));
        }

        [Fact]
        public void ItemsMissingAnArrayAreUnequalToThoseWithOneAndStillHashAndSerialize()
        {
            GltfDocument document = BuildDocument();
            GltfDocument other = document.Clone();
            // Null Weights must differ from an array. Likewise a skin with joints differs from one
            // without, and an accessor built with arguments differs from a default one.
            other.Meshes[0].Weights = null;
            var bounded = new Accessor(0, 0, ComponentType.FLOAT, 1, 0, 1, ContainerType.SCALAR);
            var json = new StringWriter();

            new Skin().Serialize(new JsonTextWriter(json));

            Assert.False(document.Equals(other));
            Assert.False(new Skin(new[] { 1 }).Equals(new Skin()));
            Assert.False(bounded.Equals(new Accessor()));
            // A skin whose arrays are null must still hash, and it must serialize to an empty
            // object.
            Assert.Contains(new Skin(), new HashSet<Skin> { new Skin() });
            Assert.Equal("{}", json.ToString());
        }

        [Fact]
        public void LoadingRefusesBadStrideMissingFilesAndBrokenGlb()
        {
            string gltf = Path.Combine(_folder, "stride.gltf");
            Save(BuildDocument(), "stride-embedded.gltf", GltfTypes.Embedded);
            // The Replace relies on the writer's exact "byteStride": 12 spacing, where 12 is three
            // 4-byte floats per position. A negative stride must be refused.
            File.WriteAllText(gltf, File.ReadAllText(Path.Combine(_folder, "stride-embedded.gltf"))
                                        .Replace("\"byteStride\": 12", "\"byteStride\": -12"));
            // Five bytes, shorter than the 12-byte GLB header, so reading must fail.
            var brokenGlb = new StreamReader(new MemoryStream(Encoding.ASCII.GetBytes("glTF\u0002")));

            Assert.Throws<InvalidDataException>(() => Load(gltf));
            // A missing file is refused when the reader is made, before any Load.
            Assert.Throws<FileNotFoundException>(() => GltfReader.CreateGltfReader(Path.Combine(_folder, "none.gltf")));
            Assert.Throws<InvalidDataException>(() => new GltfDocument().Load(GltfReader.CreateGltfReader(brokenGlb)));
        }

        [Fact]
        public void UnsupportedImageFormatIsRefused()
        {
            string gifPath = Path.Combine(_folder, "texture.gif");
            // A .gif file whose content starts with GIF89a; saving must refuse it.
            File.WriteAllBytes(gifPath, Encoding.ASCII.GetBytes("GIF89a...."));

            Assert.Throws<NotSupportedException>(() => Save(BuildDocument(gifPath), "gif.glb", GltfTypes.Glb));
        }

        /// <summary>
        /// Builds the sample document: a red material, and with an image path also an image, a
        /// sampler, a texture and a second, textured material. It adds one mesh, Square: four
        /// vertices in two triangles, every attribute set for all four vertices, and one morph
        /// target. It also adds a camera, a skin and one translation animation.
        /// </summary>
        private static GltfDocument BuildDocument(string imagePath = null)
        {
            GltfDocument document = new GltfDocument();
            document.Extras.AddProperty("source", "LanreVex");
            document.Materials.Add(Material.CreateBuilder().SetBaseColor(new Color(1, 0, 0, 1)).SetNameOfMaterial("Red"));

            if (imagePath != null)
            {
                document.Images.Add(new Image(imagePath));
                document.Samplers.Add(new Sampler(MagFilter.LINEAR, MinFilter.LINEAR));
                document.Textures.Add(new Texture(0, 0));
                document.Materials.Add(Material.CreateBuilder().SetBaseTexture(new TextureInfo(0, 0)));
            }

            Mesh mesh = new Mesh { Name = "Square", Weights = new double[] { 0.5 } };
            mesh.AddPrimitive(0);
            MeshAttributes attributes = mesh.Primitives[0].MeshAttributes;
            attributes.Positions.AddRange(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(1, 1, 0), new Vector3(0, 1, 0) });
            attributes.Normals.AddRange(Enumerable.Repeat(new Vector3(0, 0, 1), 4));
            attributes.TextureCoordinates_0.AddRange(new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(1, 1), new Vector2(0, 1) });
            attributes.TextureCoordinates_1.AddRange(Enumerable.Repeat(new Vector2(0.5f, 0.5f), 4));
            attributes.Colors_0.AddRange(Enumerable.Repeat(new Vector4(1, 1, 1, 1), 4));
            attributes.Tangents.AddRange(Enumerable.Repeat(new Vector4(1, 0, 0, 1), 4));
            attributes.Joints_0.AddRange(Enumerable.Repeat(new Vector4(1, 0, 0, 0), 4));
            attributes.Weights_0.AddRange(Enumerable.Repeat(new Vector4(1, 0, 0, 0), 4));
            mesh.Primitives[0].Triangles.AddRange(new[] { new Triangle(0, 1, 2), new Triangle(0, 2, 3) });
            mesh.Primitives[0].MeshTargets.Add(new MeshTargets
            {
                PositionPoints = Enumerable.Range(0, 4).Select(i => new Vector3(0, 0, i * 0.25f)).ToList()
            });
            document.Meshes.Add(mesh);

            document.Cameras.Add(new Camera(new PerspectiveCamera(0.8, 0.1, 1.5, 100)));
            document.Skins.Add(new Skin(new[] { 1 }) { Matrices = new List<float[]> { new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 2, 0, 0, 1 } } });
            var sampler = new GLTFEngine.Primitives.Animation.Sampler(0, 0)
            {
                InputValues = new List<float> { 0, 1 },
                OutputValues = new List<float> { 0, 0, 0, 1, 2, 3 },
                OutputType = ContainerType.VEC3
            };
            document.Animations.Add(new Animation(new List<Channel> { new Channel(new ChannelTarget(TargetPath.TRANSLATION, 1), 0) },
                                                  new List<GLTFEngine.Primitives.Animation.Sampler> { sampler }));
            // Build(true) makes the nodes: node 0 is the root and node 1, its child, holds the
            // mesh. The camera and skin can only be attached after this call.
            document.Build(true);
            document.Nodes[1].Camera = 0;
            document.Nodes[1].Skin = 0;

            return document;
        }

        private WriteResult Save(GltfDocument document, string fileName, GltfTypes type)
        {
            using GltfWriter writer = GltfWriter.CreateGltfWriter(_folder, fileName, type);

            // The writer, declared with using, is disposed when this method returns after Save, so
            // the files are complete before a test reads them.
            return document.Save(writer);
        }

        private static GltfDocument Load(string path)
        {
            GltfDocument document = new GltfDocument();

            using (GltfReader reader = GltfReader.CreateGltfReader(path))
            {
                // The reader is disposed right after Load, so the test holds no open file handles.
                document.Load(reader);
            }

            return document;
        }
    }
}
