/*
 * Holds a glTF model as editable objects (meshes, nodes, materials, skins, animations and the
 * rest) and converts it to and from .gltf JSON and .glb binary form. Load parses the JSON, either
 * directly or from the JSON chunk of a GLB. DisassembleBuffer then unpacks the binary data into
 * the mesh, skin and animation objects, and the raw Buffers, BufferViews and Accessors are
 * emptied. Build works the other way: it clears those collections and writes the object data into
 * one new buffer, adding a buffer view per data group. Every save path reads Buffers[0], so after
 * Load, Build has to run before Save. The transform methods either edit root node transforms
 * (ShiftModel, ScaleModel, RotateModel) or rewrite vertex positions directly (ShiftGeometry,
 * ScaleGeometry, RotateGeometry).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using GLTFEngine.Enums;
using GLTFEngine.Extension;
using GLTFEngine.IO;
using GLTFEngine.Primitives;
using GLTFEngine.Primitives.Animation;
using GLTFEngine.Primitives.CameraPrimitives;
using GLTFEngine.Primitives.MaterialPrimitives;
using GLTFEngine.Primitives.MemoryManagment;
using GLTFEngine.Primitives.MeshPrimitives;
using Newtonsoft.Json;
using Buffer = GLTFEngine.Primitives.MemoryManagment.Buffer;
using Sampler = GLTFEngine.Primitives.MaterialPrimitives.Sampler;

namespace GLTFEngine
{
    /// <summary>
    /// Class representing 3D geometry saved in .gltf or .glb, with possible textures, animations, etc.
    /// </summary>
    public class GltfDocument
    {        
        /// <summary>
        /// Initializes a new instance of the <see cref="GltfDocument"/> class.
        /// </summary>
        public GltfDocument()
        {
            // MainScene starts at 0, the same index SerializeScenes falls back to when the stored
            // index is out of range.
            MainScene = 0;
            Asset = new Asset();
            Extras = new Extras();
            Meshes = new GltfCollection<Mesh>();       
            Nodes = new GltfCollection<Node>();
            Accessors = new GltfCollection<Accessor>();
            Buffers = new GltfCollection<Buffer>();
            BufferViews = new GltfCollection<BufferView>();
            Images = new GltfCollection<Image>(true);           
            Textures = new GltfCollection<Texture>();
            Materials = new GltfCollection<Material>(true);           
            Skins = new GltfCollection<Skin>();            
            Animations = new GltfCollection<Animation>();
            Scenes = new GltfCollection<Scene>();
            Cameras = new GltfCollection<Camera>();
            Samplers = new GltfCollection<Sampler>();
        }
                
        #region Properties
        /// <summary>
        /// Gets the asset.
        /// </summary>
        /// <value>
        /// The asset.
        /// </value>
        public Asset Asset { get; private set; }
        
        /// <summary>
        /// Gets the extras.
        /// </summary>
        /// <value>
        /// The extras.
        /// </value>
        public Extras Extras { get; private set; }
        
        /// <summary>
        /// Gets the images.
        /// </summary>
        /// <value>
        /// The images.
        /// </value>
        public GltfCollection<Image> Images { get; private set; }
        /// <summary>
        /// Gets the materials.
        /// </summary>
        /// <value>
        /// The materials.
        /// </value>
        public GltfCollection<Material> Materials { get; private set; }
        
        /// <summary>
        /// Gets the meshes.
        /// </summary>
        /// <value>
        /// The meshes.
        /// </value>
        public GltfCollection<Mesh> Meshes { get; private set; }
        
        /// <summary>
        /// Gets the textures.
        /// </summary>
        /// <value>
        /// The textures.
        /// </value>
        public GltfCollection<Texture> Textures { get; private set; }
        
        /// <summary>
        /// Gets the skins.
        /// </summary>
        /// <value>
        /// The skins.
        /// </value>
        public GltfCollection<Skin> Skins { get; private set; }
        
        /// <summary>
        /// Gets the samplers.
        /// </summary>
        /// <value>
        /// The samplers.
        /// </value>
        public GltfCollection<Sampler> Samplers { get; private set; }
        
        /// <summary>
        /// Gets the cameras.
        /// </summary>
        /// <value>
        /// The cameras.
        /// </value>
        public GltfCollection<Camera> Cameras { get; private set; }
        
        /// <summary>
        /// Gets the scenes.
        /// </summary>
        /// <value>
        /// The scenes.
        /// </value>
        public GltfCollection<Scene> Scenes { get; private set; }       
        
        /// <summary>
        /// Gets the animations.
        /// </summary>
        /// <value>
        /// The animations.
        /// </value>
        public GltfCollection<Animation> Animations { get; private set; }
        
        /// <summary>
        /// Gets the nodes.
        /// </summary>
        /// <value>
        /// The nodes.
        /// </value>
        public GltfCollection<Node> Nodes { get; private set; }
        
        /// <summary>
        /// Gets the main scene index.
        /// </summary>
        /// <value>
        /// The scene.
        /// </value>
        public int MainScene { get; internal set; }

        /// <summary>
        /// Gets the accessors.
        /// </summary>
        /// <value>
        /// The accessors.
        /// </value>
        public GltfCollection<Accessor> Accessors { get; }        
        /// <summary>
        /// Gets the buffers.
        /// </summary>
        /// <value>
        /// The buffers.
        /// </value>
        public GltfCollection<Buffer> Buffers { get; }
        
        /// <summary>
        /// Gets the buffer views.
        /// </summary>
        /// <value>
        /// The buffer views.
        /// </value>
        public GltfCollection<BufferView> BufferViews { get; }
        #endregion
        #region Public methods
        /// <summary>
        /// Determines whether the specified <see cref="GltfDocument" />, is equal to this instance.
        /// </summary>
        /// <param name="other">The <see cref="GltfDocument" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="GltfDocument" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(GltfDocument other)
        {
            // Compares Asset, the Extras properties and the element sequences of images,
            // materials, meshes, textures, skins, samplers, cameras, animations and nodes, plus
            // MainScene. Scenes, Accessors, Buffers and BufferViews take no part, so two documents
            // whose scenes differ still compare equal. SequenceEqual uses each element's own
            // Equals and is order-sensitive, so identical elements in a different order make the
            // result false.
            return other != null && other.Asset.Equals(Asset) &&
                   other.Extras.Properties.SequenceEqual(Extras.Properties) &&
                   other.Images.SequenceEqual(Images) &&
                   other.Materials.SequenceEqual(Materials) &&
                   other.Meshes.SequenceEqual(Meshes) &&
                   other.Textures.SequenceEqual(Textures) &&
                   other.Skins.SequenceEqual(Skins) &&
                   other.Samplers.SequenceEqual(Samplers) &&
                   other.Cameras.SequenceEqual(Cameras) &&
                   other.Animations.SequenceEqual(Animations) &&
                   other.Nodes.SequenceEqual(Nodes) &&
                   other.MainScene == MainScene;
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object" />, is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Any object that is not a GltfDocument, including null, yields false; a match is
            // passed on to the typed overload.
            if (!(obj is GltfDocument other))
            {
                return false;
            }

            return Equals(other);
        }
               
        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode()
        {
            // Folds each hashed member into a running value as hash * 23 + member hash, starting
            // from 19. In C#'s default unchecked context the multiplication wraps on overflow
            // instead of throwing. Example with one sampler hashing to 5 and every other
            // collection empty: 19 * 23 + 5 = 442, then Asset and MainScene are folded in the same
            // way.
            int hash = 19;
           
            // Collections are folded in a fixed order, so the same elements in a different order
            // give a different hash, which agrees with the order-sensitive SequenceEqual in
            // Equals.
            foreach (Sampler sampler in Samplers)
            {
                hash = hash * 23 + sampler.GetHashCode();
            }
            
            foreach (Node node in Nodes)
            {
                hash = hash * 23 + node.GetHashCode();
            }
            
            foreach (Animation animation in Animations)
            {
                hash = hash * 23 + animation.GetHashCode();
            }
            
            foreach (Camera camera in Cameras)
            {
                hash = hash * 23 + camera.GetHashCode();
            }
            
            foreach (Skin skin in Skins)
            {
                hash = hash * 23 + skin.GetHashCode();
            }
                       
            foreach (Texture texture in Textures)
            {
                hash = hash * 23 + texture.GetHashCode();
            }

            foreach (Mesh mesh in Meshes)
            {
                hash = hash * 23 + mesh.GetHashCode();
            }
            
            foreach (Material material in Materials)
            {
                hash = hash * 23 + material.GetHashCode();
            }
            
            foreach (Image image in Images)
            { 
                hash = hash * 23 + image.GetHashCode();
            }

            // Extras is compared in Equals but not hashed here; equal documents still get equal
            // hashes because every hashed member is also compared.
            hash = hash * 23 + Asset.GetHashCode();
            hash = hash * 23 + MainScene.GetHashCode();
            
            return hash;
        }
        
        /// <summary>
        /// Makes a deep copy of the current<see cref="GltfDocument" />.
        /// </summary>
        /// <returns>
        /// A deep copy of the current<see cref="GltfDocument" />.
        /// </returns>
        public GltfDocument Clone()
        {
            // The object initializer runs after the constructor, so the copy starts with empty
            // collections and only its Asset, Extras and MainScene are replaced; the private
            // setters are reachable because this code is inside the class.
            GltfDocument copy = new GltfDocument
                                    {
                                        MainScene = MainScene,
                                        Asset = Asset.Clone(),                                       
                                        Extras = Extras.Clone()
                                    };

            // Each element is copied through its own Clone and added in the source order, so index
            // references between collections point at the matching copies. Accessors, Buffers and
            // BufferViews are not copied, so the copy holds no packed binary data until Build is
            // called on it.
            copy.Meshes.AddRange(Meshes.Select(mesh => mesh.Clone()).ToList());
            copy.Nodes.AddRange(Nodes.Select(node => node.Clone()).ToList());
            copy.Images.AddRange(Images.Select(image => image.Clone()).ToList());
            copy.Textures.AddRange(Textures.Select(texture => texture.Clone()).ToList());
            copy.Materials.AddRange(Materials.Select(material => material.Clone()).ToList());
            copy.Skins.AddRange(Skins.Select(skin => skin.Clone()).ToList());
            copy.Animations.AddRange(Animations.Select(animation => animation.Clone()).ToList());
            copy.Scenes.AddRange(Scenes.Select(scene => scene.Clone()).ToList());
            copy.Cameras.AddRange(Cameras.Select(camera => camera.Clone()).ToList());
            copy.Samplers.AddRange(Samplers.Select(sampler => sampler.Clone()).ToList());
            
            return copy;
        }

        /// <summary>
        /// Loads <see cref="GltfDocument" /> from stream using <see cref="GltfReader" />.
        /// </summary>
        /// <param name="gltfReader">The glTF reader.</param>
        /// <exception cref="System.ArgumentNullException">gltfReader;  can not be null</exception>
        public void Load(GltfReader gltfReader)
        {
            // A null reader is rejected before any stream is touched.
            if (gltfReader == null)
                throw new ArgumentNullException(nameof(gltfReader), " can not be null");

            // IsGlbDocument receives only the underlying stream, so the choice between GLB and
            // JSON does not depend on a file name. The GLB branch takes its buffer from the
            // container and does not resolve external URIs.
            if (GlbDocument.IsGlbDocument(gltfReader.StreamReader.BaseStream)) LoadGlb(gltfReader.StreamReader.BaseStream);
            else
            {
                // For plain .gltf the JSON fills the collections, then buffer and image URIs are
                // resolved against DocumentLoadingDirectory, or against null when ReadSettings is
                // null.
                JsonTextReader reader = new JsonTextReader(gltfReader.StreamReader);
                Deserialize(reader);

                ResolveBuffers(gltfReader.ReadSettings?.DocumentLoadingDirectory);
                ResolveImages(gltfReader.ReadSettings?.DocumentLoadingDirectory);
            }
            
            // Runs for both formats: the binary data is unpacked into mesh, skin and animation
            // objects, then Buffers, BufferViews and Accessors are emptied, so after Load the
            // document holds no packed buffer until Build runs.
            DisassembleAndCleanBuffer();
        }
        
        /// <summary>
        /// Saves the document and returns <see cref="WriteResult" /> if save to file.
        /// </summary>
        /// <param name="gltfWriter">The glTF writer.</param>
        /// <returns>If the document is saved to a file the return value is the result of the operation,
        ///          otherwise it is null.</returns>
        /// <exception cref="ArgumentNullException">gltfWriter;  cannot be null</exception>
        public WriteResult Save(GltfWriter gltfWriter)
        {
            if (gltfWriter == null)
                throw new ArgumentNullException(nameof(gltfWriter), "cannot be null");

            // SaveToStream reads Buffers[0] on every path, so after Load the caller must call
            // Build first.
            SaveToStream(gltfWriter);
            
            // The WriteResult is returned only when FileSavingPath is set; for a stream-only save
            // null is returned even if the writer's result holds data.
            if(!string.IsNullOrWhiteSpace(gltfWriter.WriteSettings.FileSavingPath))
            {
                gltfWriter.WriteResult.PathToDocument = gltfWriter.WriteSettings.FileSavingPath;
                return gltfWriter.WriteResult;
            }

            return null;
        }

        /// <summary>
        /// To move a geometry use this method.
        /// </summary>
        /// <param name="shiftVector">The shift vector.</param>
        public void ShiftModel(Vector3 shiftVector)
        {
            // Only root nodes are changed. Under the glTF node hierarchy a child inherits its
            // parent's transform, so changing the child as well would apply the shift twice. Each
            // node is tested with CanTransformNode, which scans all nodes, so the loop costs time
            // proportional to the square of the node count.
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (CanTransformNode(i))
                {
                    // A node with a matrix is changed through that matrix rather than through TRS
                    // values. The translation matrix and the node's matrix are combined by
                    // MultiplyMatrices, translation first, and the result is passed through
                    // ChangeMatrixOrder.
                    if (Nodes[i].Matrix != null && Nodes[i].Matrix.Length > 0)
                    {
                        Nodes[i].Matrix = shiftVector.CreateTranslationMatrix()
                           .MultiplyMatrices(Nodes[i].Matrix).ChangeMatrixOrder();
                    }
                    else if (Nodes[i].Translation != null && Nodes[i].Translation.Length > 0)
                    {
                        // Assumes a translation array of at least three elements. Example:
                        // translation [1, 2, 3] shifted by (1, 0, -1) becomes [2, 2, 2].
                        Nodes[i].Translation[0] += shiftVector.X;
                        Nodes[i].Translation[1] += shiftVector.Y;
                        Nodes[i].Translation[2] += shiftVector.Z;
                    }
                    else
                    {
                        // A node with neither matrix nor translation receives the shift vector
                        // itself as its translation.
                        Nodes[i].Translation = new double[] { shiftVector.X, shiftVector.Y, shiftVector.Z };
                    }
                }
            }
        }
        /// <summary>
        /// To scale a geometry use this method.
        /// </summary>
        /// <param name="scaleVector">The scale vector.</param>
        public void ScaleModel(Vector3 scaleVector)
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (CanTransformNode(i))
                {
                    // Here the node's matrix comes first and the scale matrix second in
                    // MultiplyMatrices, the reverse of the order ShiftModel uses.
                    if (Nodes[i].Matrix != null && Nodes[i].Matrix.Length > 0)
                    {
                        Nodes[i].Matrix = Nodes[i].Matrix.MultiplyMatrices(scaleVector
                            .CreateScaleMatrix()).ChangeMatrixOrder();
                    }
                    else if (Nodes[i].Scale != null && Nodes[i].Scale.Length > 0)
                    {
                        // Existing scale factors are multiplied component-wise. Example: scale [2,
                        // 2, 2] times (0.5, 1, 3) gives [1, 2, 6]; a zero component collapses the
                        // node along that axis.
                        Nodes[i].Scale[0] *= scaleVector.X;
                        Nodes[i].Scale[1] *= scaleVector.Y;
                        Nodes[i].Scale[2] *= scaleVector.Z;
                    }
                    else
                    {
                        // Without a matrix or scale the vector itself becomes the node's scale,
                        // since an absent glTF scale means (1, 1, 1).
                        Nodes[i].Scale = new double[] { scaleVector.X, scaleVector.Y, scaleVector.Z };
                    }
                }
            }
        }

        /// <summary>
        /// To rotate a geometry use this method in addition to the rotation function provided for the buffer.
        /// </summary>
        /// <param name="rotateVector">The rotate vector.</param>
        /// <example>
        /// <code>
        /// gltfDocument.RotateGeometry(Math.PI / 2, AxisTypes.X);
        /// gltfDocument.RotateModel(new Vector4(0.7071f, 0, 0, 0.7071f));
        /// </code>
        /// </example>
        public void RotateModel(Vector4 rotateVector)
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (CanTransformNode(i))
                {
                    // Matrix nodes combine their matrix with the rotation matrix built from the
                    // quaternion, node matrix first, the same order ScaleModel uses.
                    if (Nodes[i].Matrix != null && Nodes[i].Matrix.Length > 0)
                    {
                        Nodes[i].Matrix = Nodes[i].Matrix.MultiplyMatrices(rotateVector
                                                                          .CreateRotationMatrix()).ChangeMatrixOrder();
                    }
                    else if (Nodes[i].Rotation != null && Nodes[i].Rotation.Length > 0)
                    {
                        // Quaternions are stored as [x, y, z, w], as glTF requires. The four
                        // expressions form the Hamilton product q × r, with q the node's current
                        // rotation and r the argument. Example: identity [0, 0, 0, 1] times r =
                        // (0.7071, 0, 0, 0.7071) gives x = 1 × 0.7071 = 0.7071 and w = 1 × 0.7071
                        // = 0.7071, so the node takes r unchanged.
                        double[] q = Nodes[i].Rotation;
                        Nodes[i].Rotation = new double[]
                        {
                            q[3] * rotateVector.X + q[0] * rotateVector.W + q[1] * rotateVector.Z - q[2] * rotateVector.Y,
                            q[3] * rotateVector.Y - q[0] * rotateVector.Z + q[1] * rotateVector.W + q[2] * rotateVector.X,
                            q[3] * rotateVector.Z + q[0] * rotateVector.Y - q[1] * rotateVector.X + q[2] * rotateVector.W,
                            q[3] * rotateVector.W - q[0] * rotateVector.X - q[1] * rotateVector.Y - q[2] * rotateVector.Z
                        };
                        // Normalizing keeps the product a unit quaternion, as glTF rotations must
                        // be, and stops rounding errors from growing over repeated calls.
                        Nodes[i].Rotation = Nodes[i].Rotation.Vector4Normalize();
                    }
                    else
                    {
                        // With no stored rotation the argument becomes the rotation, passed
                        // through Vector4Normalize in the same way.
                        Nodes[i].Rotation = new double[] { rotateVector.X, rotateVector.Y, rotateVector.Z, rotateVector.W };
                        Nodes[i].Rotation = Nodes[i].Rotation.Vector4Normalize();
                    }
                }
            }
        }

        /// <summary>
        /// When the method is executed, the previously created buffer, indices and attributes will be ignored.
        /// </summary>
        /// <param name="buildNodes">if set to <c>true</c> [build nodes].</param>
        public void Build(bool buildNodes = false)
        {
            // Rebuilding nodes discards all scenes and every existing node. With Scenes empty,
            // SerializeScenes later writes a default scene pointing at node 0, the root BuildNodes
            // creates.
            if (buildNodes)
            {
                Scenes.Clear();

                BuildNodes();
            }

            // The old packed data is dropped before writing so that offsets and view indices start
            // from zero in the new buffer.
            Buffers.Clear();
            BufferViews.Clear();
            Accessors.Clear();

            using MemoryStream memoryStream = new MemoryStream();
            using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);

            // The call order fixes the layout: indices first at offset 0, then attribute groups,
            // morph targets, and finally skin and animation data. WriteIndicesToBuffer relies on
            // being first because its view always starts at byte 0. Each writer receives the
            // document so the per-primitive code can work with its collections.
            WriteIndicesToBuffer(memoryStream, binaryWriter);
            WriteAttributes(memoryStream, binaryWriter);
            WriteTargetsToBuffer(memoryStream, binaryWriter);
            WriteSkinsAndAnimations(memoryStream, binaryWriter);  
            // Flush pushes any bytes the BinaryWriter still holds into the MemoryStream before
            // ToArray copies the contents; the using declarations dispose both only when the
            // method ends.
            binaryWriter.Flush();
            
            // All packed data ends up in this one buffer, which is the Buffers[0] the save
            // routines read.
            Buffer buffer = new Buffer(memoryStream.ToArray());
            Buffers.Add(buffer);
        }
        /// <summary>
        /// Sets the main scene private
        /// By default, the root scene is loaded in the nodes [0].
        /// </summary>
        /// <param name="sceneIndex">Index of the scene.</param>
        public void SetMainScene(int sceneIndex)
        {
            // An out-of-range index is ignored without error. Example: with 3 scenes,
            // SetMainScene(2) takes effect, while 3 or -1 leave MainScene unchanged. After
            // Build(true) Scenes is empty, so every index is ignored.
            if (Scenes.Count > sceneIndex && sceneIndex > -1)
            {          
                MainScene = sceneIndex;
            }
        }
        /// <summary>
        /// Rotates the geometry.
        /// </summary>
        /// <param name="angle">The angle in radians.</param>
        /// <param name="axis">The axis.</param>
        /// <param name="roundDigits">The round digits.</param>
        public void RotateGeometry(double angle, AxisTypes axis, int roundDigits = 10)
        {
            // Angles smaller in magnitude than Constants.E are treated as no rotation and return
            // at once.
            if (Math.Abs(angle) < Constants.E)
            {
                return;
            }

            // Only vertex positions are rotated; normals, tangents and node transforms stay as
            // they are. The position lists are edited in place, so the change is packed on the
            // next Build.
            for (int i = 0; i < Meshes.Count; i++)
            {
                for (int j = 0; j < Meshes[i].Primitives.Count; j++)
                {
                    List<Vector3> positions = Meshes[i].Primitives[j].MeshAttributes.Positions;

                    for (int k = 0; k < positions.Count; k++)
                    {
                        Vector3 position = positions[k];
                        Vector3 rotatePosition = new Vector3();

                        // Each branch applies the right-handed rotation matrix for its axis and
                        // keeps that axis's coordinate. Example for X with angle π/2 and position
                        // (0, 1, 0): Y = 1·cos(π/2) − 0 ≈ 6.1e-17, which rounds to 0 at 10 digits,
                        // and Z = 1·sin(π/2) = 1, giving (0, 0, 1).
                        if (axis == AxisTypes.X)
                        {
                            rotatePosition.X = position.X;
                            rotatePosition.Y = (float)(Math.Round(position.Y * Math.Cos(angle) - position.Z * Math.Sin(angle), roundDigits));
                            rotatePosition.Z = (float)(Math.Round(position.Y * Math.Sin(angle) + position.Z * Math.Cos(angle), roundDigits));
                        }
                        else if (axis == AxisTypes.Y)
                        {
                            rotatePosition.X = (float)(Math.Round(position.X * Math.Cos(angle) + position.Z * Math.Sin(angle), roundDigits));
                            rotatePosition.Y = position.Y;
                            rotatePosition.Z = (float)(Math.Round(-position.X * Math.Sin(angle) + position.Z * Math.Cos(angle), roundDigits));
                        }
                        else //Z
                        {
                            // Any axis value other than X or Y is handled as Z.
                            rotatePosition.X = (float)(Math.Round(position.X * Math.Cos(angle) - position.Y * Math.Sin(angle), roundDigits));
                            rotatePosition.Y = (float)(Math.Round(position.X * Math.Sin(angle) + position.Y * Math.Cos(angle), roundDigits));
                            rotatePosition.Z = position.Z;
                        }

                        // The new vector replaces the list element instead of the old one being
                        // edited.
                        positions[k] = rotatePosition;
                    }
                }
            }
        }

        /// <summary>
        /// Shifts the geometry along the specified <see cref="shift"/> vector.
        /// </summary>
        /// <param name="shift">The <see cref="Vector3"/>, along which the buffer should be shifted.</param>
        public void ShiftGeometry(Vector3 shift)
        {
            // Adds the shift to every vertex position of every primitive and leaves node
            // transforms alone. Unlike ShiftModel, this moves meshes under child nodes too, and a
            // mesh used by several nodes moves in each of them.
            for (int i = 0; i < Meshes.Count; i++)
            {
                for (int j = 0; j < Meshes[i].Primitives.Count; j++)
                {
                    List<Vector3> positions = Meshes[i].Primitives[j].MeshAttributes.Positions;

                    for (int k = 0; k < positions.Count; k++)
                    {
                        Vector3 position = positions[k];
                        Vector3 shiftedPosition = new Vector3();

                        // Example: position (1, 2, 3) shifted by (0, -2, 1) becomes (1, 0, 4).
                        shiftedPosition.X = position.X + shift.X;
                        shiftedPosition.Y = position.Y + shift.Y;
                        shiftedPosition.Z = position.Z + shift.Z;

                        positions[k] = shiftedPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Scales the geometry by vector.
        /// </summary>
        /// <param name="scale">The <see cref="Vector3"/> by which the buffer should be scaled.</param>
        public void ScaleGeometry(Vector3 scale)
        {
            // Scales vertex positions component-wise about each mesh's own origin; normals and
            // tangents are not touched.
            for (int i = 0; i < Meshes.Count; i++)
            {
                for (int j = 0; j < Meshes[i].Primitives.Count; j++)
                {
                    List<Vector3> positions = Meshes[i].Primitives[j].MeshAttributes.Positions;

                    for (int k = 0; k < positions.Count; k++)
                    {
                        Vector3 position = positions[k];
                        Vector3 scaledPosition = new Vector3();

                        // Example: (1, 2, 3) scaled by (2, 0.5, -1) gives (2, 1, -3); a negative
                        // factor mirrors the mesh and a zero flattens it.
                        scaledPosition.X = position.X * scale.X;
                        scaledPosition.Y = position.Y * scale.Y;
                        scaledPosition.Z = position.Z * scale.Z;

                        positions[k] = scaledPosition;
                    }
                }
            }
        }
        #endregion
        #region Internal methods
        /// <summary>
        /// Dispatches on WriteSettings.GltfType. Glb writes the binary container. Gltf writes an
        /// external .bin file and texture files beside the JSON. Any other value embeds the buffer
        /// and images in the JSON itself. Every path reads Buffers[0], so Build must have run.
        /// </summary>
        internal void SaveToStream(GltfWriter gltfWriter)
        {
            if (gltfWriter.WriteSettings.GltfType == GltfTypes.Glb) SaveGlb(gltfWriter.StreamWriter.BaseStream);
            else
            {
                if(gltfWriter.WriteSettings?.GltfType == GltfTypes.Gltf)
                    SaveResourcesAsExternal(gltfWriter);
                else
                    SaveResourcesAsEmbedded();

                // Indented formatting only changes whitespace in the written JSON.
                JsonTextWriter writer = new JsonTextWriter(gltfWriter.StreamWriter);
                writer.Formatting = Formatting.Indented;
                
                Serialize(writer);
            }

            // The StreamWriter is flushed for all formats so the bytes reach the base stream
            // before the caller continues; the stream is not closed here.
            gltfWriter.StreamWriter.Flush();
        }

        /// <summary>
        /// Each buffer resolves its own URI against the load directory, which is null when no read
        /// settings were given.
        /// </summary>
        internal void ResolveBuffers(string loadDirectory)
        {
            foreach (var buffer in Buffers)
            {
                buffer.ResolveUri(loadDirectory);
            }
        }
        
        /// <summary>
        /// Images get the same URI resolution as buffers; the count check only skips an empty loop.
        /// </summary>
        internal void ResolveImages(string loadDirectory)
        {
            if (Images.Count > 0)
            {
                foreach (Image image in Images)
                {
                    image.ResolveImageUri(loadDirectory);
                }
            }
        }
        
        /// <summary>
        /// Build produces exactly one buffer, and only Buffers[0] is embedded, together with every
        /// image.
        /// </summary>
        internal void SaveResourcesAsEmbedded()
        {
            Buffers[0].SaveAsEmbedded();
            
            foreach (var image in Images)
            {
                image.SaveAsEmbedded();
            }
        }

        /// <summary>
        /// Writes the buffer as a .bin file named after the target file and each image into a
        /// Textures subfolder, recording every path in the writer's WriteResult.
        /// Directory.CreateDirectory does nothing when the folder already exists.
        /// </summary>
        internal void SaveResourcesAsExternal(GltfWriter gltfWriter)
        {
            Directory.CreateDirectory(gltfWriter.WriteSettings.FileSavingDirectory);
            
            // Example: a FileSavingPath ending in model.gltf gives model.bin inside
            // FileSavingDirectory.
            string filePathWithExtension =
                Path.Combine(gltfWriter.WriteSettings.FileSavingDirectory,
                             Path.ChangeExtension(Path.GetFileName(gltfWriter.WriteSettings.FileSavingPath), "bin"));
            
            Buffers[0].SaveAsExternal(filePathWithExtension);
            // The .bin path goes into the result that Save returns when a file path is set.
            gltfWriter.WriteResult.PathToBuffer = filePathWithExtension;

            if (Images.Count > 0)
            {
                gltfWriter.WriteResult.PathsToTextures = new List<string>(Images.Count);                
                // Image numbers are zero-padded to two digits, or to three when there are more
                // than 99 images. For example, 12 images give image01 to image12, and 150 give
                // image001 to image150.
                string imageNumberFormat = Images.Count > 99 ? "000" : "00";
                
                DirectoryInfo directoryInfo = new DirectoryInfo(gltfWriter.WriteSettings.FileSavingDirectory);
                // CreateSubdirectory does not fail when Textures already exists, so repeated saves
                // reuse the folder.
                directoryInfo.CreateSubdirectory("Textures");

                for (int i = 0; i < Images.Count; i++)
                {
                    // The base name passed in carries no extension; the path returned by
                    // SaveAsExternal, not the base name, is what gets recorded.
                    string fullFileSavingPath = Images[i].SaveAsExternal(Path.Combine(gltfWriter.WriteSettings.FileSavingDirectory, 
                                                                                  "Textures",
                                                                                  "image" + (i + 1).ToString(imageNumberFormat)));
                    
                    gltfWriter.WriteResult.PathsToTextures.Add(fullFileSavingPath);
                }
            }
        }
        
        /// <summary>
        /// Replaces all nodes with one empty root at index 0 followed by one node per mesh, so mesh
        /// i is carried by node i + 1. Example: 3 meshes give nodes 0 to 3, and the root receives
        /// AddChildren(3).
        /// </summary>
        internal void BuildNodes()
        {
            Nodes.Clear();
            Nodes.Add(new Node());

            for (int i = 0; i < Meshes.Count; i++)
            {
                Nodes.Add(new Node(i));
            }
            
            Nodes[0].AddChildren(Nodes.Count - 1);
        }

        /// <summary>
        /// The order matters: DisassembleBuffer needs the accessors, views and buffers to read
        /// from, and they are cleared only after unpacking has finished.
        /// </summary>
        internal void DisassembleAndCleanBuffer()
        {
            DisassembleBuffer();           
            
            Buffers.Clear();
            BufferViews.Clear();
            Accessors.Clear();
        }
        
        /// <summary>
        /// Writes the top-level JSON object with asset first and scene and scenes next through
        /// SerializeScenes; each collection then writes itself under its glTF property name.
        /// </summary>
        internal void Serialize(JsonTextWriter writer)
        {
            writer.WriteStartObject();
            
            writer.WritePropertyName("asset");
            Asset.Serialize(writer);
            
            SerializeScenes(writer);            
            
            Nodes.Serialize(writer, "nodes");
            Meshes.Serialize(writer, "meshes");
            Animations.Serialize(writer, "animations");
            Skins.Serialize(writer, "skins");
            Accessors.Serialize(writer, "accessors");
            Materials.Serialize(writer, "materials");
            Textures.Serialize(writer, "textures");
            Images.Serialize(writer, "images");
            Samplers.Serialize(writer, "samplers");
            BufferViews.Serialize(writer, "bufferViews");
            Buffers.Serialize(writer, "buffers");
            Cameras.Serialize(writer, "cameras");

            // extras is written only when it holds properties, so an empty Extras leaves no key in
            // the output.
            if (Extras.Properties.Count > 0)
            {
                writer.WritePropertyName("extras");
                Extras.Serialize(writer);
            }
            
            // WriteEnd closes the top-level object opened by WriteStartObject.
            writer.WriteEnd();
        }
        #endregion
        #region Private methods
        /// <summary>
        /// Splits the GLB container into chunks keyed by chunk type, parses the JSON chunk as
        /// UTF-8, and assigns the binary chunk to the first buffer. Buffer URIs are not resolved on
        /// this path because the data comes from the container itself.
        /// </summary>
        private void LoadGlb(Stream stream)
        {
            var chunks = GlbDocument.ReadBinaryFile(stream);
            
            using (StringReader sr = new StringReader(Encoding.UTF8.GetString(chunks[GlbDocument.JsonChunkType])))
            {
                using JsonTextReader reader = new JsonTextReader(sr);
                Deserialize(reader);
            }

            // The JSON must declare at least one buffer for Buffers[0] to exist here. Images are
            // unpacked after this assignment so the buffer content is in place when
            // DisassembleImage receives the document.
            Buffers[0].BufferContent = chunks[GlbDocument.BinChunkType];
            
            foreach (Image image in Images)
            {
                image.DisassembleImage(this);
            }
        }
        
        /// <summary>
        /// Appends every image's bytes after the existing buffer content and adds one buffer view
        /// per image before writing the container. Example: with a 1000-byte buffer, a 200-byte
        /// first image gets offset 1000 and the second image offset 1200. BufferViews.Count is
        /// passed as the index the new view will have. The enlarged buffer and added views stay on
        /// the document after the call.
        /// </summary>
        private void SaveGlb(Stream stream)
        {
            using (MemoryStream bufferArray = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(bufferArray))
            {
                long bufferSize = Buffers[0].BufferContent.Length;

                foreach (Image image in Images)
                {
                    BufferViews.Add(image.WriteToBuffer(writer, BufferViews.Count, bufferSize + bufferArray.Length));
                }
                
                Buffers[0].BufferContent =  Buffers[0].BufferContent.Concat(bufferArray.ToArray()).ToArray();
            }
           
            GlbDocument.WriteDocumentToStream(this, stream);
        }

        /// <summary>
        /// A node counts as a root when no node lists its index among Children. The check scans
        /// every node, so each call costs time proportional to the node count.
        /// </summary>
        private bool CanTransformNode(int nodeIndex)
        {
            foreach (var node in Nodes)
            {
                if (node.Children.Contains(nodeIndex))
                {
                    return false;
                }
            }

            return true;
        }
        
        /// <summary>
        /// Writes vertex attributes in groups, each covering all primitives of all meshes: colors,
        /// joints, positions with normals, tangents, both texture coordinate sets, then weights.
        /// Each writer receives the offset where its group began. A view is added only when a group
        /// wrote bytes, so each view's index depends on which earlier groups, including the indices
        /// view, were present.
        /// </summary>
        private void WriteAttributes(MemoryStream memoryStream, BinaryWriter binaryWriter)
        {
            long bufferSizeBefore = memoryStream.Length;

            foreach (Mesh mesh in Meshes)
            {
                foreach (Primitive primitive in mesh.Primitives)
                {
                    primitive.MeshAttributes.WriteColorToBuffer(this, binaryWriter, bufferSizeBefore);
                }
            }
            
            if (memoryStream.Length - bufferSizeBefore > 0)
            {
                BufferView colorBufferView = new BufferView(bufferSizeBefore,
                                                            memoryStream.Length - bufferSizeBefore,
                                                            BufferViewTargets.ARRAY_BUFFER,
                                                            16);
                BufferViews.Add(colorBufferView);
            }
            
            bufferSizeBefore = memoryStream.Length;
            
            foreach (Mesh mesh in Meshes)
            {
                foreach (Primitive primitive in mesh.Primitives)
                {
                    primitive.MeshAttributes.WriteJointToBuffer(this, binaryWriter, bufferSizeBefore);
                }
            }
            
            if (memoryStream.Length - bufferSizeBefore > 0)
            {
                // The joint view is created with BufferViewTargets.NONE, unlike the ARRAY_BUFFER
                // target of the other attribute views.
                BufferView jointBufferView = new BufferView(bufferSizeBefore,
                                                                memoryStream.Length - bufferSizeBefore,
                                                                BufferViewTargets.NONE,
                                                                8);
                BufferViews.Add(jointBufferView);
            }
            
            bufferSizeBefore = memoryStream.Length;
            
            foreach (Mesh mesh in Meshes)
            {
                foreach (Primitive primitive in mesh.Primitives)
                {
                    // Positions and normals share one view: each primitive writes its positions
                    // and then its normals, so the view holds A's positions, A's normals, B's
                    // positions, B's normals and so on.
                    primitive.MeshAttributes.WritePositionToBuffer(this, binaryWriter, bufferSizeBefore);
                    primitive.MeshAttributes.WriteNormalToBuffer(this, binaryWriter, bufferSizeBefore);
                }
            }
            
            if (memoryStream.Length - bufferSizeBefore > 0)
            {
                BufferView positionNormalBufferView = new BufferView(bufferSizeBefore,
                                                            memoryStream.Length - bufferSizeBefore,
                                                            BufferViewTargets.ARRAY_BUFFER,
                                                            12);
                BufferViews.Add(positionNormalBufferView);
            }
            
            bufferSizeBefore = memoryStream.Length;
            
            foreach (Mesh mesh in Meshes)
            {
                foreach (Primitive primitive in mesh.Primitives)
                {
                    primitive.MeshAttributes.WriteTangentToBuffer(this, binaryWriter, bufferSizeBefore);
                }
            }
            
            if (memoryStream.Length - bufferSizeBefore > 0)
            {
                BufferView tangentBufferView = new BufferView(bufferSizeBefore,
                                                              memoryStream.Length - bufferSizeBefore,                                                              
                                                              BufferViewTargets.ARRAY_BUFFER,
                                                              16);
                BufferViews.Add(tangentBufferView);
            }
            
            bufferSizeBefore = memoryStream.Length;
            
            foreach (Mesh mesh in Meshes)
            {
                foreach (Primitive primitive in mesh.Primitives)
                {
                    // Both texture coordinate sets of each primitive go into the same view, set 0
                    // before set 1.
                    primitive.MeshAttributes.WriteTexture_0ToBuffer(this, binaryWriter, bufferSizeBefore);
                    primitive.MeshAttributes.WriteTexture_1ToBuffer(this, binaryWriter, bufferSizeBefore);
                }
            }
            
            if (memoryStream.Length - bufferSizeBefore > 0)
            {
                BufferView textureBufferView = new BufferView(bufferSizeBefore,
                                                              memoryStream.Length - bufferSizeBefore,                                                              
                                                              BufferViewTargets.ARRAY_BUFFER,
                                                              8);
                BufferViews.Add(textureBufferView);
            }
            
            bufferSizeBefore = memoryStream.Length;
            
            foreach (Mesh mesh in Meshes)
            {
                foreach (Primitive primitive in mesh.Primitives)
                {
                    primitive.MeshAttributes.WriteWeightToBuffer(this, binaryWriter, bufferSizeBefore);
                }
            }

            if (memoryStream.Length - bufferSizeBefore > 0)
            {
                BufferView weightBufferView = new BufferView(bufferSizeBefore,
                                                              memoryStream.Length - bufferSizeBefore,                                                              
                                                              BufferViewTargets.ARRAY_BUFFER,
                                                              16);
                BufferViews.Add(weightBufferView);
            }
            
            bufferSizeBefore = memoryStream.Length;
            
            foreach (Mesh mesh in Meshes)
            {
                foreach (Primitive primitive in mesh.Primitives)
                {
                    primitive.MeshAttributes.WriteTangentToBuffer(this, binaryWriter, bufferSizeBefore);
                }
            }

            if (memoryStream.Length - bufferSizeBefore > 0)
            {
                BufferView tangentBufferView = new BufferView(bufferSizeBefore,
                                                              memoryStream.Length - bufferSizeBefore,                                                              
                                                              BufferViewTargets.ARRAY_BUFFER,
                                                              16);
                BufferViews.Add(tangentBufferView);
            }
        }

        /// <summary>
        /// Reads tokens until the input ends. Whenever the current token's value is one of the
        /// top-level glTF names, the reader is handed to the matching member, which consumes that
        /// section, and the loop continues from where the member stopped. Any other token is
        /// skipped.
        /// </summary>
        private void Deserialize(JsonTextReader jsonReader)
        {
            while (jsonReader.Read())
            {
                if (jsonReader.Value != null)
                {
                    switch (jsonReader.Value)
                    {
                        case "asset":
                            Asset.Deserialize(jsonReader);
                            continue;
                        // The default scene index is read as a number by DeserializeMainScene.
                        case "scene":
                            DeserializeMainScene(jsonReader);
                            continue;
                        case "scenes":
                            Scenes.Deserialize(jsonReader);
                            continue;
                        case "cameras":
                            Cameras.Deserialize(jsonReader);
                            continue;
                        case "extras":
                            Extras.Deserialize(jsonReader);
                            continue;
                        case "samplers":
                            Samplers.Deserialize(jsonReader);
                            continue;
                        case "animations":
                            Animations.Deserialize(jsonReader);
                            continue;
                        case "meshes":
                            Meshes.Deserialize(jsonReader);
                            continue;
                        case "skins":
                            Skins.Deserialize(jsonReader);
                            continue;
                        case "accessors":
                            Accessors.Deserialize(jsonReader);
                            continue;
                        case "materials":
                            Materials.Deserialize(jsonReader);
                            continue;
                        case "nodes":
                            Nodes.Deserialize(jsonReader);
                            continue;
                        case "bufferViews":
                            BufferViews.Deserialize(jsonReader);
                            continue;
                        case "buffers":
                            Buffers.Deserialize(jsonReader);
                            continue;
                        case "images":
                            Images.Deserialize(jsonReader);
                            continue;
                        case "textures":
                            Textures.Deserialize(jsonReader);
                            continue;
                    }
                }
            }
        }

        /// <summary>
        /// Indices of all primitives are written one after another into a single
        /// ELEMENT_ARRAY_BUFFER view. The view is built from 0 and memoryStream.Length, which
        /// covers exactly the index bytes only because Build calls this on an empty stream.
        /// </summary>
        private void WriteIndicesToBuffer(MemoryStream memoryStream, BinaryWriter binaryWriter)
        {
            long bufferSizeBefore = memoryStream.Length;

            foreach (Mesh mesh in Meshes)
            {
                foreach (Primitive primitive in mesh.Primitives)
                {
                    primitive.WriteIndices(this, binaryWriter);
                }
            }
            
            if (memoryStream.Length - bufferSizeBefore > 0)
            {
                BufferView indicesBufferView = new BufferView(0, 
                                                                memoryStream.Length,
                                                                BufferViewTargets.ELEMENT_ARRAY_BUFFER);
                
                BufferViews.Add(indicesBufferView);
            }
        }
        
        /// <summary>
        /// Morph targets of every primitive share one ARRAY_BUFFER view that starts after the
        /// attribute data.
        /// </summary>
        private void WriteTargetsToBuffer(MemoryStream memoryStream, BinaryWriter binaryWriter)
        {
            long bufferSizeBefore = memoryStream.Length;

            foreach (Mesh mesh in Meshes)
            {
                foreach (Primitive primitive in mesh.Primitives)
                {
                    foreach (MeshTargets target in primitive.MeshTargets)
                    {
                        target.WriteTargetToBuffer(this, binaryWriter, bufferSizeBefore);
                    }
                }
            }
            
            if (memoryStream.Length - bufferSizeBefore > 0)
            {
                BufferView targetBufferView = new BufferView(bufferSizeBefore,
                                                             memoryStream.Length - bufferSizeBefore,
                                                             BufferViewTargets.ARRAY_BUFFER,
                                                             12);
                BufferViews.Add(targetBufferView);
            }
        }

        /// <summary>
        /// Skin matrices and animation sampler data each get their own view with target NONE, skins
        /// first. The Count checks only skip empty loops; the byte-count check still decides
        /// whether a view is added.
        /// </summary>
        private void WriteSkinsAndAnimations(MemoryStream memoryStream, BinaryWriter binaryWriter)
        {
            long bufferSizeBefore = memoryStream.Length;
            
            if (Skins.Count > 0)
            {
                foreach (Skin skin in Skins)
                {
                    skin.WriteMatricesToBuffer(this, binaryWriter, bufferSizeBefore);
                }

                if (memoryStream.Length - bufferSizeBefore > 0)
                {
                    BufferView skinBufferView = new BufferView(bufferSizeBefore,
                                                                        memoryStream.Length - bufferSizeBefore,
                                                                        BufferViewTargets.NONE);
                    BufferViews.Add(skinBufferView);
                }
            }
            
            // The start offset is reset even when there were no skins, so animation data begins
            // where the last write ended.
            bufferSizeBefore = memoryStream.Length;
            
            if (Animations.Count > 0)
            {
                foreach (Animation animation in Animations)
                {
                    foreach (var sampler in animation.Samplers)
                    {
                        sampler.WriteSamplerToBuffer(this, binaryWriter, bufferSizeBefore);
                    }
                }

                if (memoryStream.Length - bufferSizeBefore > 0)
                {
                    BufferView animationBufferView = new BufferView(bufferSizeBefore,
                                                                        memoryStream.Length - bufferSizeBefore,
                                                                        BufferViewTargets.NONE);
                    BufferViews.Add(animationBufferView);
                }
            }
        }

        /// <summary>
        /// A null value from ReadAsInt32 falls back to scene 0.
        /// </summary>
        private void DeserializeMainScene(JsonTextReader jsonReader)
        {
            MainScene = jsonReader.ReadAsInt32() ?? 0;
        }

        /// <summary>
        /// Unpacks skins, then animation samplers, then for every primitive its indices, attributes
        /// and morph targets. Each receives the document while its accessors, views and buffers are
        /// still populated.
        /// </summary>
        private void DisassembleBuffer()
        {
            for (int i = 0; i < Skins.Count; i++)
            {
                Skins[i].DisassembleMatrices(this);
            }
            
            foreach (Animation animation in Animations)
            {
                foreach (var sampler in animation.Samplers)
                {
                    sampler.DisassembleSampler(this);
                }
            }
            
            foreach (Mesh mesh in Meshes)
            {
                foreach (Primitive primitive in mesh.Primitives)
                {
                    primitive.DisassembleIndices(this);
                    primitive.MeshAttributes.DisassembleAttributes(this);
                    
                    foreach (MeshTargets target in primitive.MeshTargets)
                    {
                        target.DisassembleTargets(this);
                    }
                }
            }
        }
        
        /// <summary>
        /// Always writes a scene property. An out-of-range MainScene is written as 0; for example,
        /// MainScene 5 with 2 scenes gives "scene": 0.
        /// </summary>
        private void SerializeScenes(JsonTextWriter writer)
        {
            writer.WritePropertyName("scene");

            if(MainScene < 0 || MainScene >= Scenes.Count)
                writer.WriteValue(0);
            else
                writer.WriteValue(MainScene);
            
            // With no scenes, a single default scene listing node 0 is written so the output still
            // names a root; it matches the root node BuildNodes creates at index 0.
            if (Scenes.Count == 0)
            {
                writer.WritePropertyName("scenes");
                writer.WriteStartArray();
                writer.WriteStartObject();
                writer.WritePropertyName("nodes");
                writer.WriteStartArray();
                writer.WriteValue(0);
                writer.WriteEndArray();
                writer.WriteEndObject();
                writer.WriteEndArray();
            }
            else
            {
                Scenes.Serialize(writer, "scenes");
            }
        }
        #endregion
    }
}
