using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Brimeto.faCADes_lib
{
    /// <summary>
    /// This class holds various objekts that are used for autorotation and user interfacing.
    /// </summary>
    public class CADSettings
    {
        /// <summary>
        /// From config: Layer setting for facedes contour outlines on meta level. 
        /// </summary>
        public Layer Facade { get; set; } = new Layer() { Name = "faCADes_facade", Color = 4 };

        /// <summary>
        /// From config: Layer setting for facade contour includes
        /// </summary>
        public Layer FacadeHoles { get; set; } = new Layer() { Name = "faCADes_holes", Color = 5 };

        /// <summary>
        /// From config: Layer settings for beams by type
        /// </summary>
        [YamlMember(Alias = "beam_layers", ApplyNamingConventions = false)]
        public Dictionary<ProfileCutType, Layer> BeamLayers { get; set; } = new Dictionary<ProfileCutType, Layer>() {
            { ProfileCutType.T,new Layer(){Name = "faCADes_T-Beams", Color = 6} },
            { ProfileCutType.L,new Layer(){Name = "faCADes_L-Beams", Color = 4} },
            { ProfileCutType.Square,new Layer(){Name = "faCADes_Corner-Beams", Color = 6} }
        };

        /// <summary>
        /// Layer names for beams
        /// </summary>
        public IEnumerable<String> BeamLayerNames
        {
            // Several beam codes may share one layer name; Distinct lists each name only once.
            get => BeamLayers.Values.Select((Layer bl) => bl.Name).Distinct();
        }

        /// <summary>
        /// Returns a beam code (e.g. T or L) by layer name
        /// </summary>
        /// <param name="layerName">Name of CAD layer to lookup a profile type (Beam code in faCADes) for.</param>
        /// <returns></returns>
        public ProfileCutType BeamTypeFromLayer(string layerName)
        {
            // The comparison ignores case; the first matching entry in dictionary order wins.
            foreach (var beamLayer in this.BeamLayers)
            {
                if (beamLayer.Value.Name.ToUpperInvariant() == layerName.ToUpperInvariant()) return beamLayer.Key;
            }
            // An unknown layer name maps to L and is not reported as an error.
            return ProfileCutType.L;
        }

        /// <summary>
        /// Returns the beam layer name layer settings for a specific beam code. 
        /// </summary>
        /// <returns>Returns the beam layer name layer settings for a specific beam code. </returns>
        public Layer GetBeamLayer(ProfileCutType beam_code)
        {
            // The lookup falls back from the requested code to L and then to any configured layer.
            // With an empty map the result is null, and GetBeamTextLayer then throws.
            if (!this.BeamLayers.TryGetValue(beam_code, out Layer l))
            {
                if (!this.BeamLayers.TryGetValue(ProfileCutType.L, out l))
                {
                    l = this.BeamLayers.Values.FirstOrDefault<Layer>();
                }
            }

            return l;
        }

        /// <summary>
        /// Returns the beam layer name layer settings for a specific beam code. 
        /// </summary>
        /// <returns>Returns the beam layer name layer settings for a specific beam code. </returns>
        public Layer GetBeamTextLayer(ProfileCutType beam_code)
        {
            var l = GetBeamLayer(beam_code);
            // A new Layer is built on each call with the suffix _Texts, and it is never plotted;
            // for example, faCADes_T-Beams gives faCADes_T-Beams_Texts.
            return new Layer() { Name = string.Format("{0}_Texts", l.Name), Color = l.Color, IsPlottable = false };
        }

        /// <summary>
        /// From config: Layer setting for ceramic definition lines (overhang).
        /// </summary>
        public Layer DefinitionLines { get; set; } = new Layer() { Name = "faCADes_definition_lines", Color = 6 };

        /// <summary>
        /// From config: Layer setting for pieces cutoff shape.
        /// </summary>
        public Layer Pieces { get; set; } = new Layer() { Name = "faCADes_pieces", Color = 30 };

        /// <summary>
        /// From config: Layer setting for pieces cutoff shape hatch.
        /// </summary>
        public Layer PiecesHatch { get; set; } = new Layer() { Name = "faCADes_pieces_hatch", Color = 254 };

        /// <summary>
        /// From config: Layer setting for pieces cutoff shape hatch lines.
        /// </summary>
        public Layer PiecesCutHatch { get; set; } = new Layer() { Name = "faCADes_cut_hatch", Color = 253 };

        /// <summary>
        /// From config: Layer settings for clamp top (single)
        /// </summary>
        [YamlMember(Alias = "single_middle_clamps", ApplyNamingConventions = false)]
        public Layer SingleMiddle_Clamps { get; set; } = new Layer() { Name = "faCADes_SingleMiddle-Clamps", Color = 51 };

        /// <summary>
        /// From config: Layer settings for clamp top (shared)
        /// </summary>
        [YamlMember(Alias = "shared_middle_clamps", ApplyNamingConventions = false)]
        public Layer SharedMiddle_Clamps { get; set; } = new Layer() { Name = "faCADes_SharedMiddle-Clamps", Color = 30 };

        /// <summary>
        /// From config: Layer settings for clamp first (single)
        /// </summary>
        [YamlMember(Alias = "single_stop_top_clamps", ApplyNamingConventions = false)]
        public Layer SingleStopTop_Clamps { get; set; } = new Layer() { Name = "faCADes_SingleStopTop-Clamps", Color = 130 };

        /// <summary>
        /// From config: Layer settings for clamp first (shared)
        /// </summary>
        [YamlMember(Alias = "shared_stop_top_clamps", ApplyNamingConventions = false)]
        public Layer SharedStopTop_Clamps { get; set; } = new Layer() { Name = "faCADes_SharedStopTop-Clamps", Color = 6 };

        /// <summary>
        /// From config: Layer settings for clamp bottom (single)
        /// </summary>
        [YamlMember(Alias = "single_stop_bottom_clamps", ApplyNamingConventions = false)]
        public Layer SingleStopBottom_Clamps { get; set; } = new Layer() { Name = "faCADes_SingleStopBottom-Clamps", Color = 130 };

        /// <summary>
        /// From config: Layer settings for clamp bottom (shared)
        /// </summary>
        [YamlMember(Alias = "shared_stop_bottom_clamps", ApplyNamingConventions = false)]
        public Layer SharedStopBottom_Clamps { get; set; } = new Layer() { Name = "faCADes_SharedStopBottom-Clamps", Color = 6 };

        /// <summary>
        /// From config: Layer settings for component issues
        /// </summary>
        public Layer StructureIssues { get; set; } = new Layer() { Name = "faCADes_structure_issues", Color = 1 };

        /// <summary>
        /// From config: Layer settings for slab fix points
        /// </summary>
        public Layer StructureSlabFixPoints { get; set; } = new Layer() { Name = "faCADes_slab_fix_points", Color = 5 };

        /// <summary>
        /// From config: Layer settings for profile unions
        /// </summary>
        public Layer StructureProfileUnions { get; set; } = new Layer() { Name = "faCADes_profile_unions", Color = 2 };

        /// <summary>
        /// From config: Layer settings for wall fix point
        /// </summary>
        public Layer StructureWallFixPoints { get; set; } = new Layer() { Name = "faCADes_wall_fix_points", Color = 1 };

        /// <summary>
        /// From config: Layer settings for support point
        /// </summary>
        public Layer StructureSupportPoints { get; set; } = new Layer() { Name = "faCADes_support_points", Color = 3 };

        /// <summary>
        /// From config: Layer settings for the structure contour
        /// </summary>
        public Layer StructureContour { get; set; } = new Layer() { Name = "faCADes_building_contour", Color = 140 };

        /// <summary>
        /// From config: Layer settings for slab lines
        /// </summary>
        public Layer SlabLines { get; set; } = new Layer() { Name = "faCADes_slabs", Color = 2 };

        /// <summary>
        /// From config: Layer setting for profile cutting lines
        /// </summary>
        public Layer ProfileCuttingLines { get; set; } = new Layer() { Name = "faCADes_profile_cutting_lines", Color = 210 };

        /// <summary>
        /// From config: Layer settings for dimensions
        /// </summary>
        public Layer Dimensions { get; set; } = new Layer() { Name = "faCADes_dimensions", Color = 1 };

        /// <summary>
        /// From config: Layer settings for config layer
        /// </summary>
        public Layer Config { get; set; } = new Layer() { Name = "faCADes_config", Color = 7, IsPlottable = false };

        /// <summary>
        /// Layers of the ceramic config part (returns all, useful for updating)
        /// </summary>
        /// <returns>Layers of the ceramic config part (returns all, useful for updating)</returns>
        public IEnumerable<Layer> CeramicLayers()
        {
            return new List<Layer>() { this.DefinitionLines };
        }

        /// <summary>
        /// Layers used in the ceramic part of the config (without frozen layers in this layers group)
        /// </summary>
        /// <param name="dataModel"></param>
        /// <returns> Layers used in the ceramic part of the config</returns>
        public IEnumerable<Layer> CeramicCleanLayers(DataModel dataModel)
        {
            var layers = new List<Layer>() { this.Config, this.Pieces };
            if (dataModel.SystemConfiguration.Variables.General.DrawPieceHatches)
            {
                layers.Add(this.PiecesHatch);
                layers.Add(this.PiecesCutHatch);
            }
            return layers;
        }

        /// <summary>
        /// Ceramic layers that should be frozen during any structural procedure
        /// </summary>
        /// <param name="dataModel"></param>
        /// <returns>Ceramic layers that should be frozen during any structural procedure</returns>
        public IEnumerable<Layer> CeramicFrozenLayers(DataModel dataModel)
        {
            return this.StructureLayers(dataModel).Union(new Layer[] { this.DefinitionLines });
        }

        /// <summary>
        /// All Beam layer cad layers (beams and texts)
        /// </summary>
        public IEnumerable<Layer> AllBeamLayers()
        {
            // Union compares Layer by reference, because Layer does not override Equals. Text
            // layers are new on every call, so they never merge, and neither do equal-looking
            // copies from YAML.
            return this.BeamLayers.Values.Union(this.BeamLayers.Keys.Select(bc => GetBeamTextLayer(bc)));
        }

        /// <summary>
        /// Layers for everything structure (returns all, useful for updating)
        /// </summary>
        /// <param name="dataModel"></param>
        /// <returns></returns>
        public IEnumerable<Layer> StructureLayers(DataModel dataModel)
        {
            // The same reference-based Union removes a layer only when the same object appears
            // twice, not when two layers share a name.
            var layers = new List<Layer>() { SingleMiddle_Clamps, SharedMiddle_Clamps, SingleStopBottom_Clamps, SingleStopTop_Clamps, SharedStopBottom_Clamps, SharedStopTop_Clamps, StructureIssues, StructureSlabFixPoints, StructureWallFixPoints, StructureSupportPoints, StructureProfileUnions, StructureContour, SlabLines }.Union(this.AllBeamLayers());
            if (dataModel.SystemConfiguration.CompanySettings.SupportsProfileCuttingLines)
            {
                // The profile cutting lines layer is managed only when the company settings
                // support it.
                layers = layers.Union(new Layer[] { ProfileCuttingLines });
            }
            return layers;
        }


        /// <summary>
        /// Layers used during cleaning before deleting config
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Layer> StructureCleanLayers()
        {
            // StructureContour and SlabLines are left out, so cleaning does not touch the building
            // contour or the slabs.
            return new List<Layer>() { this.Config, this.SingleMiddle_Clamps, this.SharedMiddle_Clamps, this.SingleStopBottom_Clamps, this.SingleStopTop_Clamps, this.SharedStopBottom_Clamps, this.SharedStopTop_Clamps, this.StructureIssues, this.StructureSlabFixPoints, this.StructureWallFixPoints, this.StructureSupportPoints, this.StructureProfileUnions }.Union(this.AllBeamLayers());
        }

        /// <summary>
        /// Layers used during procedures are frozen once
        /// </summary>
        /// <param name="dataModel"></param>
        /// <returns></returns>
        public IEnumerable<Layer> StructureFrozenLayers(DataModel dataModel)
        {
            // The ceramic definition lines, the clamps, the contour and the pieces are grouped
            // here to be frozen during structural procedures.
            var layers = CeramicLayers().Union(new Layer[] { SingleMiddle_Clamps, SharedMiddle_Clamps, SingleStopBottom_Clamps, SingleStopTop_Clamps, SharedStopBottom_Clamps, SharedStopTop_Clamps, StructureContour, Pieces });
            if (dataModel.SystemConfiguration.Variables.General.DrawPieceHatches)
            {
                layers = layers.Union(new Layer[] { PiecesHatch, PiecesCutHatch });
            }
            return layers;
        }

        /// <summary>
        /// Layers for updating Facades
        /// </summary>
        /// <param name="dataModel"></param>
        /// <returns></returns>
        public IEnumerable<Layer> GeneralLayers(DataModel dataModel)
        {
            var layers = new List<Layer>() { Facade, FacadeHoles, Pieces, Config, Dimensions };
            if (dataModel.SystemConfiguration.Variables.General.DrawPieceHatches)
            {
                layers.Add(PiecesHatch);
                layers.Add(PiecesCutHatch);
            }
            return layers;
        }

        /// <summary>
        /// All Layers (full settings for update CAD Settings)
        /// </summary>
        /// <param name="dataModel">Active DataModel.</param>
        /// <returns>Enumerable of Layers</returns>
        public IEnumerable<Layer> AllLayers(DataModel dataModel)
        {
            // A layer shared by several groups, such as Pieces or Config, comes up once, because
            // it is the same object.
            return this.GeneralLayers(dataModel).Union(this.CeramicLayers()).Union(this.StructureLayers(dataModel));
        }

        /// <summary>
        /// All closed Polygon Layers in Settings
        /// </summary>
        /// <param name="dataModel">Active DataModel.</param>
        /// <returns>Enumerable of Layers</returns>
        public IEnumerable<Layer> ClosedPolygonLayers(DataModel dataModel)
        {
            // The dataModel argument is not used; the list is fixed.
            return new List<Layer>() { Facade, FacadeHoles, Pieces, StructureContour };
        }

        /// <summary>
        /// Deserialize CADSettings from YAML (used when reading variables from yaml)
        /// </summary>
        /// <param name="yamlStream"></param>
        /// <returns></returns>
        public static CADSettings FromYAML(TextReader yamlStream)
        {
            // YAML keys are written in underscore form, for example facade_holes. The aliased
            // members use their aliases exactly as written, and keys that are missing keep the
            // default values above.
            var deserializer = new DeserializerBuilder()
                .WithNamingConvention(UnderscoredNamingConvention.Instance)
                .Build();
            return deserializer.Deserialize<CADSettings>(yamlStream);
        }

        /// <summary>
        /// Deserialize CADSettings from YAML (used when reading from file)
        /// </summary>
        /// <param name="yamlPath"></param>
        /// <returns></returns>
        public static CADSettings FromYAMLFile(string yamlPath)
        {
            using var reader = File.OpenText(yamlPath);
            return CADSettings.FromYAML(reader);
        }
        public class Layer
        {
            public string Name { get; set; }
            public int Color { get; set; }
            public Byte TransparencyAlpha
            {
                // Transparency is clamped to 0..1 and then inverted into an alpha value from 0 to
                // 255. For example, 0.25 gives round(0.75*255)=191, and values above 1 give 0.
                get => (Byte)Math.Round((1 - Math.Max(0, Math.Min(this.Transparency, 1))) * 255);
            }
            public bool IsPlottable { get; set; } = true;
            public bool IsOff { get; set; } = false;
            public double Transparency { get; set; } = 0;
        }
    }
}
