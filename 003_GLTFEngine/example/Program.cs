/*
 * Exercises the GLTFEngine library end to end, taking the output folder as its one argument. Main
 * saves a freshly built document in each of three formats, reads every file back through Load and
 * compares it with another fresh copy from BuildDocument, printing sizes and contents with Print.
 * It then loads the .glb and the .gltf from that loop, merges them, and saves and prints the
 * result. The exit code is 2 for a wrong argument count, 1 when any reloaded document differs, and
 * 0 otherwise; the merge never affects it.
 */
using System;
using System.IO;
using GLTFEngine;
using GLTFEngine.Enums;
using GLTFEngine.IO;
using GLTFEngine.Primitives.MaterialPrimitives;
using GLTFEngine.Primitives.MeshPrimitives;

namespace GLTFEngine.Example
{
    /// <summary>
    /// Builds a small two-material mesh, saves it as .gltf (+ .bin), embedded .gltf and .glb,
    /// loads each file back, and merges two documents into one file.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Anything other than exactly one argument prints the usage line and returns 2 before
            // any folder is created.
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: dotnet run -- <output folder>");
                return 2;
            }

            // The path is made absolute and created along with any missing parents, so a relative
            // path or a folder that does not exist yet both work.
            string folder = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(folder);
            bool allEqual = true;

            foreach ((string fileName, GltfTypes type) in new[]
                     {
                         ("model.gltf", GltfTypes.Gltf), ("model-embedded.gltf", GltfTypes.Embedded),
                         ("model.glb", GltfTypes.Glb)
                     })
            {
                // Each pass saves its own new document, and the comparison below uses yet another
                // one, so the reloaded file is checked against a copy that was never passed to
                // Save.
                GltfDocument document = BuildDocument();
                WriteResult result;

                using (GltfWriter writer = GltfWriter.CreateGltfWriter(folder, fileName, type))
                {
                    result = document.Save(writer);
                }

                GltfDocument loaded = Load(result.PathToDocument);
                bool equal = loaded.Equals(BuildDocument());
                // The &= keeps the loop going after a mismatch, so all three formats are still
                // written and printed, but one false is enough to make the exit code 1.
                allEqual &= equal;

                Console.WriteLine($"{type}: {result.PathToDocument} ({new FileInfo(result.PathToDocument).Length} bytes)" +
                                  (result.PathToBuffer != null ? $", buffer {Path.GetFileName(result.PathToBuffer)}" : string.Empty));
                Print(loaded);
                Console.WriteLine($"  loaded back equal to the saved document: {equal}");
            }

            GltfDocument first = Load(Path.Combine(folder, "model.glb"));
            GltfDocument second = Load(Path.Combine(folder, "model.gltf"));
            // Both inputs are files the loop above wrote, so the merge must come after it; the
            // merged document is built before it is saved.
            GltfDocument merged = new Merger().Merge(first, second, new Vector3(2, 0, 0), null, null);
            merged.Build();

            using (GltfWriter writer = GltfWriter.CreateGltfWriter(folder, "merged.glb", GltfTypes.Glb))
            {
                merged.Save(writer);
            }

            Console.WriteLine($"Merged: {Path.Combine(folder, "merged.glb")}");
            Print(Load(Path.Combine(folder, "merged.glb")));

            return allEqual ? 0 : 1;
        }

        private static GltfDocument BuildDocument()
        {
            GltfDocument document = new GltfDocument();
            document.Materials.Add(Material.CreateBuilder().SetBaseColor(new Color(0.8, 0.1, 0.1, 1))
                                           .SetNameOfMaterial("Red"));
            document.Materials.Add(Material.CreateBuilder().SetBaseColor(new Color(0.1, 0.1, 0.8, 1))
                                           .SetNameOfMaterial("Blue").EnableDoubleSided());

            Mesh mesh = new Mesh { Name = "Two squares" };

            // The loop index serves as both the material index and the primitive index, which
            // relies on AddPrimitive appending, so the first call's primitive sits at position 0
            // and the second at 1.
            for (int material = 0; material < 2; material++)
            {
                mesh.AddPrimitive(material);
                Primitive primitive = mesh.Primitives[material];
                // Material 0's square covers x 0 to 1 and material 1's covers x 1.5 to 2.5,
                // leaving a 0.5 gap between them.
                float x = material * 1.5f;
                primitive.MeshAttributes.Positions.AddRange(new[]
                {
                    new Vector3(x, 0, 0), new Vector3(x + 1, 0, 0), new Vector3(x + 1, 1, 0), new Vector3(x, 1, 0)
                });
                primitive.MeshAttributes.Normals.AddRange(new[]
                {
                    new Vector3(0, 0, 1), new Vector3(0, 0, 1), new Vector3(0, 0, 1), new Vector3(0, 0, 1)
                });
                // Two triangles split each square along its diagonal; the indices refer to this
                // primitive's four positions, and both wind counterclockwise seen from +Z,
                // matching the normals.
                primitive.Triangles.Add(new Triangle(0, 1, 2));
                primitive.Triangles.Add(new Triangle(0, 2, 3));
            }

            document.Meshes.Add(mesh);
            document.Build(true);

            return document;
        }

        private static GltfDocument Load(string path)
        {
            GltfDocument document = new GltfDocument();

            using (GltfReader reader = GltfReader.CreateGltfReader(path))
            {
                document.Load(reader);
            }

            return document;
        }

        private static void Print(GltfDocument document)
        {
            Console.WriteLine($"  {document.Meshes.Count} mesh(es), {document.Materials.Count} material(s), {document.Nodes.Count} node(s)");

            foreach (Mesh mesh in document.Meshes)
            {
                foreach (Primitive primitive in mesh.Primitives)
                {
                    // Assumes every primitive has at least one position, as those built here have
                    // four.
                    Vector3 start = primitive.MeshAttributes.Positions[0];
                    Console.WriteLine($"  primitive: material {primitive.Material}, {primitive.MeshAttributes.Positions.Count} positions " +
                                      $"(first {start.X}, {start.Y}, {start.Z}), {primitive.Triangles.Count} triangles");
                }
            }
        }
    }
}
