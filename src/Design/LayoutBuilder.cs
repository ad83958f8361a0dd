/*
 * Turns a UnifiedTaskLayoutInformation into nested WPF grids. The root grid gets one column per
 * section. Each section grid holds its layout columns separated by fixed gap columns, and each
 * column grid stacks container visuals in rows, with optional horizontal splitters between them.
 * ConstructLayout must run first, because every build step reads the sections from the
 * UnifiedTaskLayoutInformation property it sets. Subclasses supply the visuals through
 * ContainerLayoutSource, along with the widths, the splitter rule and the row minimum heights.
 * ClearLayout tears such a tree down recursively.
 */
using NationalInstruments.InstrumentFramework.Controls;
using NationalInstruments.InstrumentFramework.Document.SourceModel;
using NationalInstruments.InstrumentFramework.Plugins;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace NationalInstruments.InstrumentFramework.Document.Design
{
    /// <summary>
    /// A base class for building layouts.
    /// </summary>
    internal abstract class LayoutBuilder
    {
        /// <summary>
        /// Zero index. Indicates first item in a zero based index system.
        /// </summary>
        protected const int ZeroIndex = 0;

        /// <summary>
        /// Indicates no minimum size for a layout element.
        /// </summary>
        protected const double NoMinimumSize = 0;

        /// <summary>
        /// Left margin in front of each small-panel visual, added in AddVisualElementInGrid.
        /// </summary>
        private const int SectionGapWidth = 8;
        /// <summary>
        /// Fixed width of the gap column inserted between two adjacent layout columns of a section.
        /// </summary>
        private const int ColumnGapWidth = 5;
        /// <summary>
        /// Non-public GridSplitter instance method, looked up once by reflection and invoked by
        /// GridSplitterDragDelta on every drag step.
        /// </summary>
        private static readonly MethodInfo _keyboardMoveSplitterMethodInfo = typeof(GridSplitter).GetMethod("KeyboardMoveSplitter", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Gets the container layout source.
        /// </summary>
        protected abstract IContainerLayoutSource ContainerLayoutSource { get; }

        /// <summary>
        /// Gets the small panel width to be used.
        /// </summary>
        protected abstract double SmallPanelWidth { get; }

        /// <summary>
        /// Gets the large section minimum width to be used.
        /// </summary>
        protected abstract double LargeSectionMinWidth { get; }

        /// <summary>
        /// Gets the unified task layout information.
        /// </summary>
        protected UnifiedTaskLayoutInformation UnifiedTaskLayoutInformation { get; private set; }

        /// <summary>
        /// Clears layout.
        /// </summary>
        /// <param name="mainPanel">Main panel used to host the layout.</param>
        public static void ClearLayout(Grid mainPanel)
        {
            // Recurses through nested grids, so a whole tree returned by ConstructLayout can be
            // emptied starting from its root grid.
            ClearGrids(mainPanel);
        }

        /// <summary>
        /// Constructs layout.
        /// </summary>
        /// <param name="unifiedTaskLayoutInformation">Unified task layout information.</param>
        /// <returns>Constructed layout.</returns>
        public Grid ConstructLayout(UnifiedTaskLayoutInformation unifiedTaskLayoutInformation)
        {
            // Stored before building because BuildSectionsInLayout and the methods it calls read
            // the sections from this property rather than from a parameter; the value is kept
            // until the next call.
            UnifiedTaskLayoutInformation = unifiedTaskLayoutInformation;

            // Each call builds and returns a fresh root grid; an earlier tree is not reused.
            var grid = new Grid();
            BuildSectionsInLayout(grid);
            return grid;
        }

        /// <summary>
        /// Builds the sections of the layout.
        /// </summary>
        /// <param name="mainLayoutGrid">The main layout grid where children rendering should occur.</param>
        private void BuildSectionsInLayout(Grid mainLayoutGrid)
        {
            var sectionsInformation = UnifiedTaskLayoutInformation.Sections.ToList();

            for (int sectionIndex = 0; sectionIndex < sectionsInformation.Count; sectionIndex++)
            {
                var sectionInformation = sectionsInformation[sectionIndex];

                // Large sections share the leftover width as star columns, each kept at least
                // LargeSectionMinWidth wide. Small sections get an Auto column sized to its
                // content, which AddVisualElementInGrid fixes at SmallPanelWidth plus the section
                // gap margin.
                var sectionWidth = sectionInformation.PanelPresentation == PanelPresentation.Large ?
                        new GridLength(1, GridUnitType.Star) :
                        new GridLength(SmallPanelWidth, GridUnitType.Auto);

                var sectionMinWidth = sectionInformation.PanelPresentation == PanelPresentation.Large ?
                        LargeSectionMinWidth :
                        NoMinimumSize;

                var sectionColumnDefinition = new ColumnDefinition()
                {
                    Width = sectionWidth,
                    MinWidth = sectionMinWidth
                };

                mainLayoutGrid.ColumnDefinitions.Add(sectionColumnDefinition);

                // One column definition is added per section, so sectionIndex is also the root
                // grid column this section grid occupies; every section sits in row zero.
                var sectionGrid = CreateGridWithRowAndColumnIndex(ZeroIndex, sectionIndex);
                mainLayoutGrid.Children.Add(sectionGrid);

                BuildColumnsInSection(sectionInformation, sectionGrid);
            }
        }

        /// <summary>
        /// Builds columns in the section layout.
        /// </summary>
        /// <param name="sectionInformation"><see cref="SectionLayoutInformation"/>.</param>
        /// <param name="sectionGrid">Section grid.</param>
        private void BuildColumnsInSection(SectionLayoutInformation sectionInformation, Grid sectionGrid)
        {
            // Small sections are collapsed rather than left out, so the Auto column stays in the
            // grid but measures to no width.
            if (sectionInformation.PanelPresentation == PanelPresentation.Small)
            {
                sectionGrid.Visibility = ContainerLayoutSource.SmallPanelsVisible ? Visibility.Visible : Visibility.Collapsed;
            }

            // A section with no columns still shows something: the source's default visual for its
            // presentation fills row zero of the section grid.
            if (!sectionInformation.Columns.Any())
            {
                var defaultContainer = ContainerLayoutSource.GetDefaultContainerLayoutVisual(sectionInformation.PanelPresentation);
                AddVisualElementInGrid(sectionGrid, defaultContainer, ZeroIndex, sectionInformation.PanelPresentation);
                return;
            }

            var columnsCount = sectionInformation.Columns.Count;
            var columnGapInPercent = (columnsCount - 1) * ColumnGapWidth / 100;
            var columnWidthInPercentage = (1d - columnGapInPercent) / columnsCount;
            var columnsInformation = sectionInformation.Columns.ToList();
            var columnIndex = 0;

            // Content columns and gap columns alternate, so columnIndex tracks the real grid
            // column rather than i. With three columns, i=0 fills grid column 0, i=1 adds a gap at
            // 1 and content at 2, and i=2 adds a gap at 3 and content at 4, giving five column
            // definitions.
            for (int i = 0; i < columnsCount; i++)
            {
                if (i != ZeroIndex)
                {
                    var gapColumnDefinition = new ColumnDefinition() { Width = new GridLength(ColumnGapWidth) };
                    sectionGrid.ColumnDefinitions.Add(gapColumnDefinition);

                    columnIndex++;
                }

                // Every content column gets the same star weight, so the content columns split the
                // width left after the fixed gap columns evenly.
                var columnWidth = new GridLength(columnWidthInPercentage, GridUnitType.Star);

                var columnDefinition = new ColumnDefinition() { Width = columnWidth };
                sectionGrid.ColumnDefinitions.Add(columnDefinition);

                var columnGrid = CreateGridWithRowAndColumnIndex(ZeroIndex, columnIndex);
                sectionGrid.Children.Add(columnGrid);

                BuildContainersInColumn(columnsInformation[i], columnGrid);
                columnIndex++;
            }
        }

        /// <summary>
        /// Adds horizontal grid splitter.
        /// </summary>
        /// <param name="rowIndex">Row index.</param>
        /// <param name="columnGrid">Column grid.</param>
        protected static void AddGridSplitterHorizontally(int rowIndex, Grid columnGrid)
        {
            // The splitter's row is Auto-sized, so it takes only the height the splitter needs.
            // The row is appended at the end, so rowIndex must equal the number of rows already
            // present for the splitter to land in it; BuildContainersInColumn keeps the two in
            // step by counting every row it adds.
            var splitter = CreateGridSplitter();
            var rowDefinition = new RowDefinition()
            {
                Height = new GridLength(1, GridUnitType.Auto)
            };

            columnGrid.RowDefinitions.Add(rowDefinition);
            splitter.SetValue(Grid.RowProperty, rowIndex);
            columnGrid.Children.Add(splitter);
        }

        /// <summary>
        /// Creates instance of grid with row and column indices.
        /// </summary>
        /// <param name="rowIndex">Row index.</param>
        /// <param name="columnIndex">Column index.</param>
        /// <returns>Instance of grid.</returns>
        protected static Grid CreateGridWithRowAndColumnIndex(int rowIndex, int columnIndex)
        {
            var grid = new Grid();
            grid.SetValue(Grid.RowProperty, rowIndex);
            grid.SetValue(Grid.ColumnProperty, columnIndex);

            return grid;
        }

        private static GridSplitter CreateGridSplitter()
        {
            // Every splitter shares the static DragDelta handler, which ClearGrids detaches again.
            var gridSplitter = new GridSplitter { Style = (Style)InstrumentPanelsResources.Instance["SmallPanelsSplitterStyle"] };
            gridSplitter.DragDelta += GridSplitterDragDelta;

            return gridSplitter;
        }

        private static void GridSplitterDragDelta(object sender, DragDeltaEventArgs e)
        {
            // Passes the drag's horizontal and vertical change to the reflected method on the
            // splitter that raised the event, then marks the event handled.
            _keyboardMoveSplitterMethodInfo.Invoke(sender, new object[] { e.HorizontalChange, e.VerticalChange });
            e.Handled = true;
        }

        private static void ClearGrids(Grid gridElement)
        {
            // Nested section and column grids are emptied before this grid's own children are
            // cleared.
            foreach (var childGrid in gridElement.Children.OfType<Grid>())
            {
                ClearGrids(childGrid);
            }

            foreach (var containerBorder in gridElement.Children.OfType<Border>())
            {
                // Detaching the border's child releases the container visual from this tree. A WPF
                // element can have only one parent, so without this the same visual could not be
                // added to a newly built layout.
                containerBorder.Child = null;
            }

            foreach (var gridSplitter in gridElement.Children.OfType<GridSplitter>())
            {
                gridSplitter.DragDelta -= GridSplitterDragDelta;
            }

            gridElement.RowDefinitions.Clear();
            gridElement.ColumnDefinitions.Clear();
            gridElement.Children.Clear();
        }

        private void AddVisualElementInGrid(Grid columnLayoutGrid, FrameworkElement containerLayout, int containerRowIndex, PanelPresentation presentation)
        {
            // Each visual gets its own row at the default star height; before the row is added,
            // the subclass may set its minimum height based on the visual.
            var containerRowDefinition = new RowDefinition();
            ApplyRowMinHeightBasedOnVisual(containerRowDefinition, containerLayout, presentation);
            columnLayoutGrid.RowDefinitions.Add(containerRowDefinition);

            if (presentation == PanelPresentation.Small)
            {
                // Small panels get a fixed width and a left margin of SectionGapWidth, and the
                // Auto section column sizes to these.
                containerLayout.Margin = new Thickness(SectionGapWidth, ZeroIndex, ZeroIndex, ZeroIndex);
                containerLayout.Width = SmallPanelWidth;
            }

            // Only the row is set, because the column grid has no column definitions, so the
            // visual sits in its single column.
            containerLayout.SetValue(Grid.RowProperty, containerRowIndex);
            columnLayoutGrid.Children.Add(containerLayout);
        }

        /// <summary>
        /// Builds containers in column layout.
        /// </summary>
        /// <param name="columnLayoutInformation">Column layout information.</param>
        /// <param name="columnLayoutGrid">Column layout grid.</param>
        private void BuildContainersInColumn(ColumnLayoutInformation columnLayoutInformation, Grid columnLayoutGrid)
        {
            // Counts grid rows, including splitter rows, so once a splitter is added it runs ahead
            // of containerOrderIndex.
            var containerRowIndex = ZeroIndex;

            if (!columnLayoutInformation.Containers.Any())
            {
                var defaultContainer = ContainerLayoutSource.GetDefaultContainerLayoutVisual(columnLayoutInformation.PanelPresentation);
                AddVisualElementInGrid(columnLayoutGrid, defaultContainer, containerRowIndex, columnLayoutInformation.PanelPresentation);
                return;
            }

            // Containers are placed top to bottom by their Index, not by their order in the
            // collection.
            var containerLayouts = columnLayoutInformation.Containers.OrderBy(containerInformation => containerInformation.Index)
                                                             .ToList();

            for (int containerOrderIndex = 0; containerOrderIndex < containerLayouts.Count; containerOrderIndex++)
            {
                // The subclass decides, for each position, whether a splitter row goes above this
                // container. If it returns true only for position 1, container 0 lands in row 0,
                // the splitter in row 1 and container 1 in row 2.
                if (CanAddHorizontalContainerSplitter(containerOrderIndex))
                {
                    AddGridSplitterHorizontally(containerRowIndex, columnLayoutGrid);
                    containerRowIndex++;
                }

                var containerInformation = containerLayouts[containerOrderIndex];
                var containerLayoutVisual = ContainerLayoutSource.GetContainerLayoutVisual(containerInformation);
                AddVisualElementInGrid(columnLayoutGrid, containerLayoutVisual, containerRowIndex, columnLayoutInformation.PanelPresentation);
                containerRowIndex++;
            }
        }

        /// <summary>
        /// Indicates whether a horizontal splitter is added before the container at this index.
        /// </summary>
        /// <param name="containerIndex">Container index.</param>
        /// <returns>True if a horizontal splitter is added, false otherwise.</returns>
        protected abstract bool CanAddHorizontalContainerSplitter(int containerIndex);

        /// <summary>
        /// Applies row min height when based on visual.
        /// </summary>
        /// <param name="rowdefinition">Row definition.</param>
        /// <param name="visualElement">Visual element.</param>
        /// <param name="presentation">Panel presentation.</param>
        protected abstract void ApplyRowMinHeightBasedOnVisual(RowDefinition rowdefinition,
                                                               FrameworkElement visualElement,
                                                               PanelPresentation presentation);
    }
}
