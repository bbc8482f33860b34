/*
 * Combines two glTF documents into one, working on the results of Clone rather than on the
 * arguments. The copy of the second document can be scaled, rotated and shifted. Its indices into
 * meshes, cameras, skins, nodes, textures, samplers, images and materials are then offset or
 * remapped to point past the first document's entries. Images and materials are added while their
 * references are remapped, and the other collections are appended last. The two fields hold the
 * working copies shared by all private steps, and each Merge call overwrites them. Every offset is
 * read from the final document's counts, so appending must come after all offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GLTFEngine.Primitives;
using GLTFEngine.Primitives.Animation;
using GLTFEngine.Primitives.MaterialPrimitives;
using GLTFEngine.Primitives.MeshPrimitives;
using Material = GLTFEngine.Primitives.MaterialPrimitives.Material;

namespace GLTFEngine
{
    /// <summary>
    ///     Класс для соединения glb документов.
    ///     Первый документ является исходным. 
    ///     Второй модель, которая присоединится к первому. 
    /// </summary>
    /// <remarks>
    ///     Созданный документ, дополняется только свойствами вторго документа. 
    /// </remarks>
    public class Merger
    {
        /// <summary>
        /// Working copy of the first document that receives everything; it is also the result
        /// returned by Merge.
        /// </summary>
        private GltfDocument _finalDocument;
        /// <summary>
        /// Working copy of the second document whose indices are rewritten in place before its
        /// items are moved into the final document.
        /// </summary>
        private GltfDocument _copyOfSecondDoc;

        /// <summary>
        /// Transforms run in the order scale, rotation, shift, and a null argument skips that step;
        /// then the fixed sequence of remapping steps runs.
        /// </summary>
        public GltfDocument Merge(GltfDocument firstDocument, GltfDocument secondDocument,
            Vector3? shift, Vector3? scale, Vector4? rotation)
        {
            _finalDocument = firstDocument.Clone();
            _copyOfSecondDoc = secondDocument.Clone();

            if (scale != null)
                _copyOfSecondDoc.ScaleModel(scale.Value);
            if (rotation != null)
                _copyOfSecondDoc.RotateModel(rotation.Value);
            if (shift != null)
                _copyOfSecondDoc.ShiftModel(shift.Value);

            // Must run first: MergeMainScene reads Scenes[0] of both documents, and the node
            // offsets assume both documents have nodes.
            AddNecessaryPrimitives();
            ChangeMaterialsIndices();
            ChangeNodesIndices();
            MergeImagesWithChangeIndicesInTextures();
            MergeMaterialsWithChangeIndicesInMesh();
            ChangeAnimationScenesIndices();
            ChangeSkinsIndices();
            MergeMainScene();
            // Comes last because every step above offsets by the first document's counts, which
            // would already include the second document's items if appending happened earlier.
            MergePrimitives();

            return _finalDocument;
        }

        /// <summary>
        /// Gives each document at least one scene and at least one node, so the later steps have a
        /// main scene to read and nodes to offset.
        /// </summary>
        private void AddNecessaryPrimitives()
        {
            if (_finalDocument.Scenes.Count < 1)
                _finalDocument.Scenes.Add(new Scene(new int[1]));
            if (_copyOfSecondDoc.Scenes.Count < 1)
                _copyOfSecondDoc.Scenes.Add(new Scene(new int[1]));

            if (_finalDocument.Nodes.Count < 1)
                _finalDocument.BuildNodes();
            if (_copyOfSecondDoc.Nodes.Count < 1)
                _copyOfSecondDoc.BuildNodes();
        }

        /// <summary>
        /// Appends the second document's remaining collections, whose indices are already
        /// rewritten, after the first document's items. Scenes start at 1 because scene 0 was
        /// folded into the first document's main scene by MergeMainScene. Same-named extras take
        /// the second document's value, except blank values, which AddProperty drops.
        /// </summary>
        private void MergePrimitives()
        {
            foreach (var property in _copyOfSecondDoc.Extras.Properties)
                _finalDocument.Extras.AddProperty(property.Key, property.Value);
            foreach (var skin in _copyOfSecondDoc.Skins)
                _finalDocument.Skins.Add(skin);
            foreach (var sampler in _copyOfSecondDoc.Samplers)
                _finalDocument.Samplers.Add(sampler);
            foreach (var texture in _copyOfSecondDoc.Textures)
                _finalDocument.Textures.Add(texture);
            foreach (var animation in _copyOfSecondDoc.Animations)
                _finalDocument.Animations.Add(animation);
            foreach (var camera in _copyOfSecondDoc.Cameras)
                _finalDocument.Cameras.Add(camera);
            for (var index = 1; index < _copyOfSecondDoc.Scenes.Count; index++)
                _finalDocument.Scenes.Add(_copyOfSecondDoc.Scenes[index]);
            foreach (var mesh in _copyOfSecondDoc.Meshes)
                _finalDocument.Meshes.Add(mesh);
            foreach (var node in _copyOfSecondDoc.Nodes)
                _finalDocument.Nodes.Add(node);
        }

        /// <summary>
        /// Shifts every texture reference of the second document's materials by the first
        /// document's texture count, because its textures are appended after those. For example,
        /// with 4 textures in the first document, a base texture index of 1 becomes 5; an index of
        /// -1 or below means no texture and is left alone.
        /// </summary>
        private void ChangeMaterialsIndices()
        {
            foreach (var material in _copyOfSecondDoc.Materials)
            {
                if (material.NormalTexture != null && material.NormalTexture.Index > -1)
                    material.NormalTexture.Index += _finalDocument.Textures.Count;
                if (material.OcclusionTexture != null && material.OcclusionTexture.Index > -1)
                    material.OcclusionTexture.Index += _finalDocument.Textures.Count;
                if (material.EmissiveTexture != null && material.EmissiveTexture.Index > -1)
                    material.EmissiveTexture.Index += _finalDocument.Textures.Count;
                if (material.BaseTexture.Index > -1)
                    material.BaseTexture.Index += _finalDocument.Textures.Count;
                if (material.MetallicRoughnessTexture.Index > -1)
                    material.MetallicRoughnessTexture.Index += _finalDocument.Textures.Count;
            }
        }

        /// <summary>
        /// A second-document node's mesh, camera and skin are shifted by the first document's
        /// counts, and its children by the first document's node count, since all these items are
        /// appended after the first document's. For example, with 10 nodes in the first document, a
        /// child index 2 becomes 12.
        /// </summary>
        private void ChangeNodesIndices()
        {
            foreach (var node in _copyOfSecondDoc.Nodes)
            {
                if (node.MeshIndex > -1)
                    node.MeshIndex += _finalDocument.Meshes.Count;
                if (node.Camera > -1)
                    node.Camera += _finalDocument.Cameras.Count;
                if (node.Skin > -1)
                    node.Skin += _finalDocument.Skins.Count;
                for (var index = 0; index < node.Children.Count; index++)
                    node.Children[index] += _finalDocument.Nodes.Count;
            }
        }

        /// <summary>
        /// Skeleton and joint node indices are shifted by the first document's node count, matching
        /// the shift in ChangeNodesIndices.
        /// </summary>
        private void ChangeSkinsIndices()
        {
            foreach (var skin in _copyOfSecondDoc.Skins)
            {
                if (skin.Skeleton > -1)
                    skin.Skeleton += _finalDocument.Nodes.Count;
                // When Joints is null the comparison with a null length is false, so the loop is
                // skipped.
                for (var index = 0; index < skin.Joints?.Length; index++)
                    skin.Joints[index] += _finalDocument.Nodes.Count;
            }
        }

        /// <summary>
        /// Adds each image to the final document and records its old position against the index
        /// Images.Add returns. Textures are then repointed through that map rather than by a fixed
        /// offset.
        /// </summary>
        private void MergeImagesWithChangeIndicesInTextures()
        {
            var newIndices = new Dictionary<int, int>();

            for (var index = 0; index < _copyOfSecondDoc.Images.Count; index++)
            {
                var image = _copyOfSecondDoc.Images[index];
                var added = _finalDocument.Images.Add(image);
                newIndices.Add(index, added);
            }

            foreach (var texture in _copyOfSecondDoc.Textures)
            {
                // An image index with no entry in the map, such as -1, stays unchanged.
                if (newIndices.ContainsKey(texture.ImageIndex))
                    texture.ImageIndex = newIndices[texture.ImageIndex];
                // Samplers are only appended later in MergePrimitives, so a plain offset by the
                // first document's sampler count is used here.
                if (texture.SamplerIndex > -1)
                    texture.SamplerIndex += _finalDocument.Samplers.Count;
            }
        }

        /// <summary>
        /// Adds each material to the final document, maps old positions to the returned indices,
        /// and repoints every mesh primitive's material; an index with no entry, such as -1, stays
        /// unchanged.
        /// </summary>
        private void MergeMaterialsWithChangeIndicesInMesh()
        {
            var newIndices = new Dictionary<int, int>();

            for (var index = 0; index < _copyOfSecondDoc.Materials.Count; index++)
            {
                var material = _copyOfSecondDoc.Materials[index];
                var added = _finalDocument.Materials.Add(material);
                newIndices.Add(index, added);
            }

            foreach (var mesh in _copyOfSecondDoc.Meshes)
            foreach (var primitive in mesh.Primitives)
            {
                if (newIndices.ContainsKey(primitive.Material))
                    primitive.Material = newIndices[primitive.Material];
            }
        }

        /// <summary>
        /// Shifts the node targets of animation channels and the root lists of every scene by the
        /// first document's node count. Scene 0 is included so that MergeMainScene can concatenate
        /// indices that are already final.
        /// </summary>
        private void ChangeAnimationScenesIndices()
        {
            foreach (var animation in _copyOfSecondDoc.Animations)
            foreach (var channel in animation.Channels)
            {
                if (channel.Target.Node > -1)
                    channel.Target.Node += _finalDocument.Nodes.Count;
            }

            foreach (var scene in _copyOfSecondDoc.Scenes)
            {
                // A scene with null Nodes makes the comparison false and is skipped.
                for (var index = 0; index < scene.Nodes?.Length; index++)
                    scene.Nodes[index] += _finalDocument.Nodes.Count;
            }
        }

        /// <summary>
        /// Appends the second main scene's roots to the first's, treating a null list as empty. For
        /// example, first roots [0, 1] plus second roots [0] shifted by 3 nodes to [3] give [0, 1,
        /// 3].
        /// </summary>
        private void MergeMainScene() => _finalDocument.Scenes[0].Nodes = (_finalDocument.Scenes[0].Nodes ?? new int[0])
            .Concat(_copyOfSecondDoc.Scenes[0].Nodes ?? new int[0]).ToArray();
    }
}
