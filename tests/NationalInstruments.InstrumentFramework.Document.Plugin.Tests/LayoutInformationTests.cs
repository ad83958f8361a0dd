using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using NationalInstruments.SourceModel.Persistence;
using Newtonsoft.Json.Linq;
using Xunit;

namespace NationalInstruments.InstrumentFramework.Document.Plugin.Tests
{
    public class LayoutInformationTests
    {
        private const string Scope = "NationalInstruments.InstrumentFramework.Scope";
        private const string Dmm = "NationalInstruments.InstrumentFramework.Dmm";

        /// <summary>
        /// Keys must match the stored format exactly, since the round-trip test compares with
        /// DeepEquals. The floating section's containers hold one container each but store a
        /// progressive count of 0. The round trip passes only if these counts are written back as
        /// read, not recounted.
        /// </summary>
        private const string LayoutJson = @"{ ""Format Version"": 1, ""Application Format Version"": 25.0, ""Layout Information"": { ""Sections"": [
            { ""Layout Information Presentation"": ""FullWidth"", ""Columns Progressive Count"": 1, ""Columns"": [
                { ""Layout Information Index"": 0, ""Containers Progressive Count"": 1, ""Containers"": [
                    { ""Layout Information Name"": ""Oscilloscope 1"", ""Layout Information Index"": 0, ""Container Model Defition"": """ + Scope + @""",
                      ""Container Assignment State"": ""Available"", ""Container Identifier"": """", ""Container Instrument Name"": ""Oscilloscope"", ""Items"": [
                        { ""Layout Information Name"": ""Scope1"", ""Layout Information Index"": 0, ""Model Definition Type"": """ + Scope + @""",
                          ""Parent Or Group Name"": ""PXI1Chassis"", ""Identification Number"": 2, ""Panel Type"": ""Oscilloscope"" } ] } ] } ] },
            { ""Layout Information Presentation"": ""Floating"", ""Columns Progressive Count"": 2, ""Columns"": [
                { ""Layout Information Index"": 0, ""Containers Progressive Count"": 0, ""Containers"": [
                    { ""Layout Information Name"": ""DMM 1"", ""Layout Information Index"": 0, ""Container Model Defition"": """ + Dmm + @""",
                      ""Container Assignment State"": ""ExplicitlyAssigned"", ""Container Identifier"": """", ""Container Instrument Name"": ""DMM"" } ] },
                { ""Layout Information Index"": 1, ""Containers Progressive Count"": 0, ""Containers"": [
                    { ""Layout Information Name"": ""DMM 2"", ""Layout Information Index"": 1, ""Container Model Defition"": """ + Dmm + @""",
                      ""Container Assignment State"": ""Available"", ""Container Identifier"": """", ""Container Instrument Name"": ""DMM"" } ] } ] } ] } }";

        /// <summary>Loads a unified task file holding the given JSON as the host does.</summary>
        private static UnifiedTask Load(string layoutJson, string pinAwareJson = BaseLexicon.EmptyJsonString)
        {
            // Takes the schemas from the composed test host. The file is upgraded before parsing,
            // as on a real load.
            var schemas = TestHost.Compose().Container.GetExportedValues<NamespaceSchema>().ToList();
            var file = new XElement("SourceFile",
                new XElement("Namespace", new XAttribute("Name", UnifiedTaskNamespaceSchema.ParsableNamespaceName), new XAttribute("Version", "1.0.0d0")),
                new XElement(XName.Get(UnifiedTask.ElementName, UnifiedTaskNamespaceSchema.ParsableNamespaceName),
                    new XAttribute("LayoutInformation", layoutJson), new XAttribute("PinAwareInformation", pinAwareJson)));
            return SourceFile.Parse(SourceFile.Upgrade(file, schemas), schemas, "Bench.sfp").OfType<UnifiedTask>().Single();
        }

        /// <summary>
        /// Built with the constructor, not CreateEmptySection. In the tests below, every container
        /// added to such a section lands in its single column.
        /// </summary>
        private static SectionLayoutInformation Section(UnifiedTaskLayoutInformation layout, PanelPresentation presentation)
        {
            var section = new SectionLayoutInformation(presentation);
            layout.AddSectionInformation(section);
            return section;
        }

        [Fact]
        public void ALayoutReadFromJsonIsWrittenBackAsItWas()
        {
            var task = Load(LayoutJson);

            var layout = task.UnifiedTaskLayoutInformation;
            // Format version 1 is current, so the file is read normally.
            Assert.False(layout.CreatedFromIncompatiblePersistenceFormat);
            Assert.Equal(new[] { PanelPresentation.FullWidth, PanelPresentation.Floating }, layout.Sections.Select(s => s.PanelPresentation).ToArray());
            var containers = layout.ContainersInLayoutInformation.ToList();
            Assert.Equal(new[] { "Oscilloscope 1", "DMM 1", "DMM 2" }, containers.Select(c => c.Name));
            // Containers take their presentation from their section.
            Assert.Equal(PanelPresentation.Floating, containers[2].PanelPresentation);
            Assert.Equal(LayoutAssignmentState.ExplicitlyAssigned, containers[1].LayoutAssignmentState);
            var panel = containers[0].PickerLayoutInformations.Single();
            Assert.Same(containers[0], panel.Parent);
            Assert.Equal(("PXI1Chassis", 2UL, "Oscilloscope"), (panel.ParentOrGroupName, panel.IdentificationNumber, panel.PanelType));

            // Assigning a layout serializes it into LayoutInformation, which must match the source
            // JSON.
            task.UnifiedTaskLayoutInformation = layout.Clone();

            Assert.True(JToken.DeepEquals(JObject.Parse(LayoutJson), JObject.Parse(task.LayoutInformation)), task.LayoutInformation);
        }

        [Fact]
        public void PinAwareInformationKeepsOneSelectedSiteAndStampsItsVersion()
        {
            // Entries without "Site Number" are dropped: [1, {}, 3] reads as [1, 3]. The unknown
            // "Other" key is kept for writing back.
            var task = Load(LayoutJson, @"{ ""Selected Sites"": [ { ""Site Number"": 1 }, { }, { ""Site Number"": 3 } ], ""Other"": true }");
            Assert.Equal(new[] { 1, 3 }, task.UnifiedTaskPinAwareInformation.SelectedSites);

            task.UpdateSelectedSite(2);

            // The update replaces the list with the one site and keeps "Other". Both version keys
            // are appended after the existing keys.
            Assert.Equal(@"{""Selected Sites"":[{""Site Number"":2}],""Other"":true,""Format Version"":1,""Application Format Version"":25.0}", task.PinAwareInformation);
        }

        [Fact]
        public void AFileOfANewerFormatIsNotRead()
        {
            const string newerPinAware = @"{""Format Version"":2,""Selected Sites"":[{""Site Number"":4}]}";
            // With Format Version 2 the layout is read as empty. The pin-aware JSON is kept as the
            // exact string read, so it can be written back unchanged.
            var task = Load(LayoutJson.Replace(@"""Format Version"": 1", @"""Format Version"": 2"), newerPinAware);

            Assert.True(task.UnifiedTaskLayoutInformation.CreatedFromIncompatiblePersistenceFormat);
            Assert.Empty(task.UnifiedTaskLayoutInformation.Sections);
            Assert.True(task.UnifiedTaskPinAwareInformation.CreatedFromIncompatiblePersistenceFormat);
            Assert.Equal(newerPinAware, task.UnifiedTaskPinAwareInformation.JsonString);
        }

        [Fact]
        public void TheLayoutHoldsOneLargePanelAndFourSmallPanels()
        {
            var layout = new UnifiedTaskLayoutInformation();
            var large = Section(layout, PanelPresentation.Large);
            var small = Section(layout, PanelPresentation.Small);

            // Limits per presentation: Large takes one container, Small takes four.
            Assert.False(layout.HasReachedMaxAllowedPanelsLimit(PanelPresentation.Large));
            large.AddNewContainerInColumn(Scope, "Oscilloscope");
            Assert.True(layout.HasReachedMaxAllowedPanelsLimit(PanelPresentation.Large));

            var names = Enumerable.Range(0, 3).Select(_ => small.AddNewContainerInColumn(Dmm, "DMM").Name).ToList();
            Assert.False(layout.HasReachedMaxAllowedPanelsLimit(PanelPresentation.Small));
            small.AddNewContainerInColumn(Dmm, "DMM");
            Assert.True(layout.HasReachedMaxAllowedPanelsLimit(PanelPresentation.Small));
            // Names count from 1 per instrument name. Index numbers the containers in their column
            // from 0.
            Assert.Equal(new[] { "DMM 1", "DMM 2", "DMM 3" }, names);
            Assert.Equal(new[] { 0, 1, 2, 3 }, small.Columns.Single().Containers.Select(c => c.Index));
        }

        [Fact]
        public void ColumnsAddedToAnEmptySectionTakeTheIndicesAfterItsFirstColumn()
        {
            var layout = new UnifiedTaskLayoutInformation();
            var section = SectionLayoutInformation.CreateEmptySection(PanelPresentation.FullWidth);
            layout.AddSectionInformation(section);

            // In a section from CreateEmptySection, each add opens a column. The indices 0, 1, 2
            // show the first add uses the section's existing first column.
            Enumerable.Range(0, 3).ToList().ForEach(_ => section.AddNewContainerInColumn(Scope, "Oscilloscope"));

            Assert.Equal(new[] { 0, 1, 2 }, section.Columns.Select(c => c.Index));
        }

        [Fact]
        public void AddingAndRemovingContainersAndPanelsIsObservedOnceEach()
        {
            var observer = new RecordingObserver();
            // The observer is set before any section exists, so every change below is reported.
            var layout = new UnifiedTaskLayoutInformation { Observer = observer };
            var section = Section(layout, PanelPresentation.Large);

            var container = section.AddNewContainerInColumn(Scope, "Oscilloscope");
            var panels = Enumerable.Range(1, 2).Select(i => new PickerLayoutInformation { Name = "Scope" + i }).ToList();
            // AddItems reports each item on its own, in order.
            container.AddItems(panels);
            container.RemoveItem(panels[0]);
            Assert.Equal(new[] { "container+ Oscilloscope 1", "item+ Scope1", "item+ Scope2", "item- Scope1" }, observer.Calls);
            Assert.Equal(LayoutAssignmentState.Unassigned, panels[0].LayoutAssignmentState);

            observer.Calls.Clear();
            var column = section.Columns.Single();
            // Removing a container reports each of its remaining items first, then the container.
            column.RemoveContainer(container);
            Assert.Equal(new[] { "item- Scope2", "container- Oscilloscope 1" }, observer.Calls);
            Assert.Empty(column.Containers);

            observer.Calls.Clear();
            // The name "Oscilloscope 1" is given again once the first one is gone.
            var next = section.AddNewContainerInColumn(Scope, "Oscilloscope");
            next.AddItem(panels[0]);
            // Removing the last item also removes the emptied container, reported after the item.
            next.RemoveItem(panels[0]);
            Assert.Equal(new[] { "container+ Oscilloscope 1", "item+ Scope1", "item- Scope1", "container- Oscilloscope 1" }, observer.Calls);
        }

        /// <summary>
        /// Records each call as text so the tests can assert the order.
        /// </summary>
        private sealed class RecordingObserver : ILayoutInformationChangeObserver
        {
            public List<string> Calls { get; } = new List<string>();

            public void OnContainerAdded(ColumnLayoutInformation parent, ContainerLayoutInformation container) => Calls.Add("container+ " + container.Name);

            public void OnContainerRemoved(ColumnLayoutInformation parent, ContainerLayoutInformation container) => Calls.Add("container- " + container.Name);

            public void OnItemAdded(ContainerLayoutInformation parent, PickerLayoutInformation item) => Calls.Add("item+ " + item.Name);

            public void OnItemRemoved(ContainerLayoutInformation parent, PickerLayoutInformation item) => Calls.Add("item- " + item.Name);
        }
    }
}
