using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GLTFEngine;
using GLTFEngine.Enums;
using GLTFEngine.Primitives.MaterialPrimitives;
using GLTFEngine.Primitives.MeshPrimitives;
using LanreVex.CommonLibrary.UI.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Color = GLTFEngine.Primitives.MaterialPrimitives.Color;
using GltfMaterial = GLTFEngine.Primitives.MaterialPrimitives.Material;
using GltfMesh = GLTFEngine.Primitives.MeshPrimitives.Mesh;
using Material = Autodesk.Revit.DB.Material;
using RevitMesh = Autodesk.Revit.DB.Mesh;

namespace LanreVex.Revit.App
{
    /// <summary>
    /// Exports the geometry the active view of the open document shows: one mesh an element, in meters with
    /// glTF's Y axis up, and a material a colour of Revit's materials.
    /// </summary>
    internal class ExportModel : ExportModelBase
    {
        private readonly ExternalCommandData _revit;

        public ExportModel(ExternalCommandData revit, ProgressBarModelBase progressBar)
            : base(progressBar)
        {
            _revit = revit;
        }

        /// <summary>
        /// Always the document that is active at the time of the call.
        /// </summary>
        private Document CurrentRevitDocument => _revit.Application.ActiveUIDocument.Document;

        /// <summary>
        /// The Latitude and Longitude that getting the surface saved on the project information.
        /// </summary>
        public override (double latitude, double longitude) GetSavedSurfaceCoordinates()
        {
            ProjectInformation projectInformation = CurrentRevitDocument.ProjectInformation;

            // A missing Latitude or Longitude parameter gives 0 for that value.
            return (projectInformation.LookupParameter("Latitude")?.AsDouble() ?? 0,
                    projectInformation.LookupParameter("Longitude")?.AsDouble() ?? 0);
        }

        protected override GltfDocument GetModel()
        {
            var document = new GltfDocument();
            // Only instances the active view shows are exported; element types are left out.
            List<Element> elements = new FilteredElementCollector(CurrentRevitDocument, CurrentRevitDocument.ActiveView.Id)
                .WhereElementIsNotElementType()
                .ToList();

            for (int i = 0; i < elements.Count; i++)
            {
                // Cancelling is checked once per element. Reading fills 0 to 20% of the bar, so
                // element 50 of 200 reports 5.
                ProgressBar.ThrowIfCanceled();
                ProgressBar.Update("Reading " + elements[i].Category?.Name, 20.0 * i / elements.Count);

                GltfMesh mesh = ReadElement(elements[i], document);

                // Elements without triangles, such as curves, add no mesh.
                if (mesh.Primitives.Count > 0)
                {
                    document.Meshes.Add(mesh);
                }
            }

            // Revit's Z axis up becomes glTF's Y axis up.
            document.RotateGeometry(-Math.PI / 2, AxisTypes.X);

            return document;
        }

        private GltfMesh ReadElement(Element element, GltfDocument document)
        {
            var mesh = new GltfMesh { Name = $"{element.Category?.Name} {element.Id}" };
            var primitives = new Dictionary<int, Primitive>();

            foreach ((RevitMesh revitMesh, ElementId materialId) in Triangulate(element.get_Geometry(new Options())))
            {
                // Faces of one element that share a material index go into one primitive.
                int material = document.Materials.Add(GetMaterial(materialId, element));

                if (!primitives.TryGetValue(material, out Primitive primitive))
                {
                    mesh.AddPrimitive(material);
                    primitive = primitives[material] = mesh.Primitives[mesh.Primitives.Count - 1];
                }

                // A Revit mesh numbers its vertices from 0, so its indices are shifted by the
                // positions already in the primitive. With 120 positions there, triangle (0, 1, 2)
                // becomes (120, 121, 122).
                uint offset = (uint)primitive.MeshAttributes.Positions.Count;
                primitive.MeshAttributes.Positions.AddRange(revitMesh.Vertices.Select(point => new Vector3(
                    (float)ToMeters(point.X), (float)ToMeters(point.Y), (float)ToMeters(point.Z))));

                for (int i = 0; i < revitMesh.NumTriangles; i++)
                {
                    MeshTriangle triangle = revitMesh.get_Triangle(i);
                    primitive.Triangles.Add(new Triangle(offset + triangle.get_Index(0), offset + triangle.get_Index(1), offset + triangle.get_Index(2)));
                }
            }

            return mesh;
        }

        /// <summary>
        /// The triangles of the faces and meshes of the geometry, instances placed by their transform; curves have none.
        /// </summary>
        private static IEnumerable<(RevitMesh mesh, ElementId materialId)> Triangulate(GeometryElement geometry)
        {
            // A null geometry, for an element that has none, yields nothing.
            foreach (GeometryObject geometryObject in geometry ?? Enumerable.Empty<GeometryObject>())
            {
                switch (geometryObject)
                {
                    case Solid solid:
                        foreach (Face face in solid.Faces)
                        {
                            yield return (face.Triangulate(), face.MaterialElementId);
                        }

                        break;
                    case RevitMesh revitMesh:
                        yield return (revitMesh, revitMesh.MaterialElementId);
                        break;
                    case GeometryInstance instance:
                        // Nested instances are walked recursively, and GetInstanceGeometry gives
                        // their geometry already placed by the transform.
                        foreach (var triangles in Triangulate(instance.GetInstanceGeometry()))
                        {
                            yield return triangles;
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// A material of the Revit material's colour, or of the element category's one.
        /// </summary>
        private GltfMaterial GetMaterial(ElementId materialId, Element element)
        {
            // An id that is not a material falls back to the category's material, and to null when
            // the category has none.
            var material = CurrentRevitDocument.GetElement(materialId) as Material ?? element.Category?.Material;
            MaterialBuilder builder = GltfMaterial.CreateBuilder();

            // Without a colour, the builder's default base colour stays.
            if (material?.Color != null)
            {
                // Revit's 0 to 255 channels are scaled to 0 to 1 and made opaque; 128 becomes
                // about 0.502.
                builder.SetBaseColor(new Color(material.Color.Red / 255d, material.Color.Green / 255d, material.Color.Blue / 255d, 1));
            }

            return builder;
        }

        private static double ToMeters(double feet)
        {
            // Revit stores lengths in decimal feet; 10 ft becomes 3.048 m.
            return UnitUtils.Convert(feet, DisplayUnitType.DUT_DECIMAL_FEET, DisplayUnitType.DUT_METERS);
        }
    }
}
