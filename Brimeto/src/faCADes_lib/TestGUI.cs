/*
 * Stands in for the interactive GUI with fixed test data. The selection comes from a text drawing
 * file. Facade data is filled with sample colours, pieces, profiles and accessory counts. Profile
 * details appear in a message box instead of being drawn.
 */
using MaterialDesignThemes.Wpf;
using MaterialDesignExtensions.Controls;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Brimeto.faCADes_lib;
using System.Windows;

namespace Brimeto.faCADes_lib
{
    public class TestGUI : DummyGUI
    {
        public override GUIData GetDataFromSelection(SystemConfiguration systemConfiguration, bool selectAll = false)
        {

            string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The file is three levels above the running assembly's folder, and File.ReadAllText
            // throws if it is missing.
            string path = Path.Combine(exeDir, "..", "..", "..", "test_drawing.txt");

            // CONTOUR and HOLE in the file are placeholders, replaced by the configured AutoCAD
            // names so the parser matches the current configuration.
            string drawing = File.ReadAllText(path).Replace("CONTOUR", systemConfiguration.Variables.AutoCAD.Facade.Name)
                .Replace("HOLE", systemConfiguration.Variables.AutoCAD.FacadeHoles.Name);

            using (var sr = new StringReader(drawing))
            {
                return new GUIData
                {
                    Polygons = Polygon.ReadFromAutoCADList(sr)
                };
            }
        }

        public override void GetFacadeData(DataModel dataModel, AbstractFacade facade)
        {
            foreach (var c in new[] { new Colour { Name = "Test1", Color = System.Drawing.Color.Fuchsia }, new Colour { Name = "Test2", Color = System.Drawing.Color.Yellow } })
            {
                // A colour is added only if the list does not already contain it.
                if (!dataModel.Colours.Contains(c)) dataModel.Colours.Add(c);
            }


            // Adds ten default pieces with no data set on them.
            for (int i = 0; i < 10; i++) facade.Pieces.Add(new Piece());

            foreach (var t in new[] { ProfileCutType.T, ProfileCutType.L })
            {
                // Makes eight profiles: each cut at lengths 1000, 1500, 3000 and 2000, each lying
                // on the X axis from the origin. The recount below then runs over them.
                foreach (var l in new[] { 1000, 1500, 3000, 2000 })
                {
                    facade.StructureProfiles.Add(new ProfileRecountItem
                    {
                        ProfileType = t,
                        Start = new Point(),
                        End = new Point(l, 0, 0)
                    });
                }

            }

            facade.UpdateStructureSimpleRecount();



            GenericCompanySettings companySettings = dataModel.SystemConfiguration.CompanySettings;

            // A list, not a dictionary: several settings may name the same block.
            List<(string Key, int Value)> amounts = new List<(string Key, int Value)>();

            // Clamp and union element blocks are counted only when the configuration uses clamps.
            // Wall and support brackets are counted in every case.
            if (dataModel.SystemConfiguration.Variables.General.UsesClamps)
            {
                amounts.Add((companySettings.ClampBlock_Shared_Middle, 10));
                amounts.Add((companySettings.ClampBlock_Shared_Stop_Top, 5));
                amounts.Add((companySettings.ClampBlock_Shared_Stop_Bottom, 5));

                amounts.Add((companySettings.ClampBlock_Single_Middle, 10));
                amounts.Add((companySettings.ClampBlock_Single_Stop_Top, 5));
                amounts.Add((companySettings.ClampBlock_Single_Stop_Bottom, 5));

                amounts.Add((companySettings.BracketBlock_SlabFixPoint, 5));

                amounts.Add((companySettings.BracketBlock_SlabFixPoint, 10));

                amounts.Add((companySettings.VerticalUnionElementBlock, 10));
                amounts.Add((companySettings.HorizontalUnionElementBlock, 5));
            }

            amounts.Add((companySettings.BracketBlock_WallFixPoint, 10));

            amounts.Add((companySettings.BracketBlock_Support, 10));


            foreach (var amount in amounts)
            {
                var blockName = amount.Key;
                // Each entry is counted under its block name, with an empty second argument.
                facade.CountAccessory(blockName, "", amount.Value);
            }

        }

        public override void DrawProfileDetails(DataModel dataModel, Dictionary<ListingAccessory, IEnumerable<FactoryProfile>> factoryProfiles)
        {
            // Shows one line per accessory with its number of factory profiles and the sum of
            // their placed lengths in mm.
            System.Windows.MessageBox.Show(string.Join("\n", factoryProfiles.Select(it => $"{it.Key}: {it.Value.Count()} Uts ({it.Value.Sum(p => p.PlacedLength)}mm)")), "Factory Profiles");
        }
    }
}
