/*
 * Draws a CodeBlockViewModel and turns mouse gestures into events. Setting CodeBlock builds a
 * NodeItem for each node and a Line for each connection, and follows both collections afterwards.
 * After every layout pass, each connector's hotspot is set to its spot's centre, and the line ends
 * bind to those hotspots. One mouse capture serves two drags: a node drag moves X and Y directly,
 * and a connection drag only raises events, so the handlers create, accept or refuse the
 * connection. Selection is kept on the nodes' IsSelected.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using ArduinoVP.CodeBlock.LogicBox;
using ArduinoVP.Events;

namespace ArduinoVP.CodeBlock.View
{
    /// <summary>
    /// The canvas of a CodeBlockViewModel: each node's logic box at its X, Y with its input
    /// connectors on the left and output connectors on the right, and each connection as a line
    /// between its connectors' hotspots. Dragging a node moves it; dragging from a connector
    /// raises the connection drag events, whose handler makes or refuses the connection; a click
    /// selects a node.
    /// </summary>
    public class CodeBlockView : Canvas
    {
        public event ConnectionDragStartedEventHandler ConnectionDragStarted;
        public event ConnectionDraggingEventHandler ConnectionDragging;
        public event QueryConnectionFeedbackEventHandler QueryConnectionFeedback;
        public event ConnectionDragCompletedEventHandler ConnectionDragCompleted;
        public event NodeDragStartedEventHandler NodeDragStarted;
        public event NodeDraggingEventHandler NodeDragging;
        public event NodeDragCompletedEventHandler NodeDragCompleted;
        public event EventHandler<LBViewEventArgs> SelectionChanged;

        /// <summary>
        /// This is the spot's diameter, and also the hit distance that FindConnectorAt uses.
        /// </summary>
        private static readonly double CONNECTOR_SIZE = 12;

        private CodeBlockViewModel mCodeBlock;
        /// <summary>
        /// Maps that let removals find the elements built for each model object; mConnectorSpots
        /// pairs every spot with its connector for hotspots and hit tests.
        /// </summary>
        private readonly Dictionary<NodeViewModel, NodeItem> mNodeItems = new Dictionary<NodeViewModel, NodeItem>();
        private readonly Dictionary<ConnectionViewModel, Line> mLines = new Dictionary<ConnectionViewModel, Line>();
        private readonly List<KeyValuePair<Ellipse, ConnectorViewModel>> mConnectorSpots = new List<KeyValuePair<Ellipse, ConnectorViewModel>>();

        /// <summary>
        /// Drag state between button down and button up; a node drag and a connection drag are
        /// never both set.
        /// </summary>
        private NodeViewModel mDragNode;
        private Point mDragPoint;
        private ConnectorViewModel mDragConnector;
        private ConnectionViewModel mDragConnection;
        private UIElement mFeedbackIndicator;

        public CodeBlockView()
        {
            Background = Brushes.Transparent;
            ClipToBounds = true;
            // Hotspots are recomputed after each layout pass, so lines follow nodes that move or
            // resize.
            LayoutUpdated += (s, e) => UpdateHotspots();
        }

        public CodeBlockViewModel CodeBlock
        {
            get { return mCodeBlock; }
            set
            {
                // The old model is unsubscribed before its elements are dropped, so its later
                // changes no longer reach this canvas.
                if (mCodeBlock != null)
                {
                    mCodeBlock.Nodes.CollectionChanged -= Nodes_CollectionChanged;
                    mCodeBlock.Connections.CollectionChanged -= Connections_CollectionChanged;
                }
                Children.Clear();
                mNodeItems.Clear();
                mLines.Clear();
                mConnectorSpots.Clear();
                mCodeBlock = value;
                if (value != null)
                {
                    value.Nodes.CollectionChanged += Nodes_CollectionChanged;
                    value.Connections.CollectionChanged += Connections_CollectionChanged;
                    // Nodes are added before connections; the lines take their positions from
                    // hotspots, which get their values after the next layout pass.
                    foreach (NodeViewModel node in value.Nodes)
                    {
                        AddNode(node);
                    }
                    foreach (ConnectionViewModel connection in value.Connections)
                    {
                        AddConnection(connection);
                    }
                }
            }
        }

        public NodeItem GetNodeItem(NodeViewModel node)
        {
            NodeItem item;
            mNodeItems.TryGetValue(node, out item);
            return item;
        }

        #region ### 節點 ###
        private void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (NodeViewModel node in e.OldItems)
                {
                    NodeItem item = GetNodeItem(node);
                    if (item != null)
                    {
                        Children.Remove(item);
                        mNodeItems.Remove(node);
                        // The removed node's spots are dropped so hotspot updates and hit tests
                        // stop seeing them.
                        mConnectorSpots.RemoveAll(p => p.Value.ParentNode == node);
                        if (node.LogicBoxView != null)
                        {
                            // This clears the box's back-reference to this canvas.
                            node.LogicBoxView.ParentCodeBlockView = null;
                        }
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (NodeViewModel node in e.NewItems)
                {
                    AddNode(node);
                }
            }
        }

        private void AddNode(NodeViewModel node)
        {
            NodeItem item = new NodeItem(node);
            item.BorderThickness = new Thickness(2);
            item.CornerRadius = new CornerRadius(4);
            // These bindings resolve against the node, which NodeItem sets as its DataContext.
            item.SetBinding(LeftProperty, new Binding("X"));
            item.SetBinding(TopProperty, new Binding("Y"));
            item.SetBinding(Border.BackgroundProperty, new Binding("NodeFillBrush"));
            item.SetBinding(Border.BorderBrushProperty, new Binding("NodeBorderBrush"));

            DockPanel panel = new DockPanel();
            StackPanel inputs = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            StackPanel outputs = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            DockPanel.SetDock(inputs, Dock.Left);
            DockPanel.SetDock(outputs, Dock.Right);
            LBViewBase lbView = node.LogicBoxView;
            if (lbView != null && lbView.TitleControl != null)
            {
                // A WPF element can have only one parent, so the title and the box are detached
                // from any earlier parent before they are added here.
                Utils.WpfUtils.RemoveChild(lbView.TitleControl.Parent, lbView.TitleControl);
                DockPanel.SetDock(lbView.TitleControl, Dock.Top);
                panel.Children.Add(lbView.TitleControl);
            }
            // The title docks at the top, the inputs on the left and the outputs on the right; the
            // logic box, added last, fills the remaining space.
            panel.Children.Add(inputs);
            panel.Children.Add(outputs);
            if (lbView != null)
            {
                Utils.WpfUtils.RemoveChild(lbView.Parent, lbView);
                lbView.ParentCodeBlockView = this;
                panel.Children.Add(lbView);
            }
            item.Child = panel;

            FillConnectors(inputs, node.InputConnectors, true);
            FillConnectors(outputs, node.OutputConnectors, false);
            // Every change to a connector collection rebuilds that side's rows.
            node.InputConnectors.CollectionChanged += (s, e) => FillConnectors(inputs, node.InputConnectors, true);
            node.OutputConnectors.CollectionChanged += (s, e) => FillConnectors(outputs, node.OutputConnectors, false);
            node.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "IsSelected")
                {
                    // A selected node shows a border of 4 instead of 2.
                    item.BorderThickness = new Thickness(node.IsSelected ? 4 : 2);
                }
            };

            // The node handler marks the click handled, so the canvas's own button-down below does
            // not clear the selection.
            item.MouseLeftButtonDown += NodeItem_MouseLeftButtonDown;
            mNodeItems[node] = item;
            Children.Add(item);
        }

        private void FillConnectors(StackPanel panel, IEnumerable<ConnectorViewModel> connectors, bool isInput)
        {
            foreach (UIElement child in panel.Children)
            {
                // Each row holds a spot and a name; the spot is child 0 in input rows and child 1
                // in output rows, so this removes only the old spots.
                mConnectorSpots.RemoveAll(p => p.Key == ((StackPanel)child).Children[isInput ? 0 : 1]);
            }
            panel.Children.Clear();
            foreach (ConnectorViewModel connector in connectors)
            {
                Ellipse spot = new Ellipse { Width = CONNECTOR_SIZE, Height = CONNECTOR_SIZE, Fill = Brushes.White, Stroke = Brushes.DimGray, Cursor = Cursors.Cross };
                TextBlock name = new TextBlock { Text = connector.Name, Margin = new Thickness(3, 0, 3, 0), VerticalAlignment = VerticalAlignment.Center };
                StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
                row.Children.Add(isInput ? (UIElement)spot : name);
                row.Children.Add(isInput ? (UIElement)name : spot);
                ConnectorViewModel target = connector;
                // StartConnectionDrag marks the click handled, so pressing a spot neither selects
                // nor drags its node.
                spot.MouseLeftButtonDown += (s, e) => StartConnectionDrag(target, e);
                mConnectorSpots.Add(new KeyValuePair<Ellipse, ConnectorViewModel>(spot, connector));
                panel.Children.Add(row);
            }
        }

        /// <summary>
        /// Each connector's hotspot is the centre of its spot on this canvas.
        /// </summary>
        private void UpdateHotspots()
        {
            foreach (KeyValuePair<Ellipse, ConnectorViewModel> pair in mConnectorSpots)
            {
                // Only spots that are loaded and inside this canvas are measured, because
                // TranslatePoint needs both elements in one tree.
                if (pair.Key.IsLoaded && IsAncestorOf(pair.Key))
                {
                    Point hotspot = pair.Key.TranslatePoint(new Point(CONNECTOR_SIZE / 2, CONNECTOR_SIZE / 2), this);
                    // The hotspot is written only when it has moved, since this runs after every
                    // layout pass.
                    if (hotspot != pair.Value.Hotspot)
                    {
                        pair.Value.Hotspot = hotspot;
                    }
                }
            }
        }

        private void SelectNode(NodeViewModel selected)
        {
            foreach (NodeViewModel node in mNodeItems.Keys)
            {
                // Every node on this canvas is updated; null deselects them all.
                node.IsSelected = node == selected;
            }
            // the selection event always names the box that was selected
            if (SelectionChanged != null && selected != null && selected.LogicBoxView != null)
            {
                SelectionChanged(this, new LBViewEventArgs(selected.LogicBoxView));
            }
        }

        private void NodeItem_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            NodeItem item = (NodeItem)sender;
            SelectNode(item.Node);
            Focus();
            mDragNode = item.Node;
            // The drag point is in canvas coordinates, and each move is measured from the previous
            // point.
            mDragPoint = e.GetPosition(this);
            // Capturing the mouse lets moves and the button release reach the canvas even when the
            // pointer leaves the node.
            CaptureMouse();
            if (NodeDragStarted != null)
            {
                NodeDragStarted(this, new NodeDragStartedEventArgs(new[] { mDragNode }));
            }
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Only clicks that no node or spot handled get here, so a click on empty canvas clears
            // the selection.
            if (!e.Handled)
            {
                SelectNode(null);
                Focus();
            }
        }
        #endregion

        #region ### 連線 ###
        private void Connections_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ConnectionViewModel connection in e.OldItems)
                {
                    Line line;
                    if (mLines.TryGetValue(connection, out line))
                    {
                        Children.Remove(line);
                        mLines.Remove(connection);
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (ConnectionViewModel connection in e.NewItems)
                {
                    AddConnection(connection);
                }
            }
        }

        private void AddConnection(ConnectionViewModel connection)
        {
            // Lines ignore hit testing, so they never take clicks from the nodes and spots under
            // them.
            Line line = new Line { Stroke = Brushes.SteelBlue, StrokeThickness = 3, IsHitTestVisible = false };
            line.SetBinding(Line.X1Property, new Binding("SourceConnectorHotspot.X") { Source = connection });
            line.SetBinding(Line.Y1Property, new Binding("SourceConnectorHotspot.Y") { Source = connection });
            line.SetBinding(Line.X2Property, new Binding("DestConnectorHotspot.X") { Source = connection });
            line.SetBinding(Line.Y2Property, new Binding("DestConnectorHotspot.Y") { Source = connection });
            // The z-order is nodes at the default 0, lines at 1 and the feedback indicator at 2.
            SetZIndex(line, 1);
            mLines[connection] = line;
            Children.Add(line);
        }

        private void StartConnectionDrag(ConnectorViewModel connector, MouseButtonEventArgs e)
        {
            ConnectionDragStartedEventArgs args = new ConnectionDragStartedEventArgs(connector);
            if (ConnectionDragStarted != null)
            {
                ConnectionDragStarted(this, args);
            }
            e.Handled = true;
            // The drag starts only if a handler supplies a connection; if none does, nothing is
            // captured, and the click is still marked handled.
            if (args.Connection == null)
            {
                return;
            }
            mDragConnector = connector;
            mDragConnection = args.Connection;
            CaptureMouse();
        }

        private ConnectorViewModel FindConnectorAt(Point point)
        {
            foreach (KeyValuePair<Ellipse, ConnectorViewModel> pair in mConnectorSpots)
            {
                // The first spot whose centre lies within 12 of the point wins, twice its radius:
                // a point 10 away still counts, and list order settles overlaps.
                if ((pair.Value.Hotspot - point).Length <= CONNECTOR_SIZE)
                {
                    return pair.Value;
                }
            }
            return null;
        }

        private void ShowFeedback(ConnectorViewModel over)
        {
            // The previous indicator is removed on every call, so at most one is shown at a time.
            if (mFeedbackIndicator != null)
            {
                Children.Remove(mFeedbackIndicator);
                mFeedbackIndicator = null;
            }
            if (over == null || QueryConnectionFeedback == null)
            {
                return;
            }
            QueryConnectionFeedbackEventArgs args = new QueryConnectionFeedbackEventArgs(mDragConnector, mDragConnection, over);
            QueryConnectionFeedback(this, args);
            FrameworkElement indicator = args.FeedbackIndicator as FrameworkElement;
            if (indicator != null)
            {
                // The indicator is centred on the target connector's hotspot.
                SetLeft(indicator, over.Hotspot.X - indicator.Width / 2);
                SetTop(indicator, over.Hotspot.Y - indicator.Height / 2);
                SetZIndex(indicator, 2);
                Children.Add(indicator);
                mFeedbackIndicator = indicator;
            }
        }
        #endregion

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            Point point = e.GetPosition(this);
            if (mDragNode != null)
            {
                // mDragPoint moves with the pointer, so each event adds only the new motion.
                Vector move = point - mDragPoint;
                mDragPoint = point;
                // The position is clamped at 0: X of 3 with a move of -5 ends at 0.
                mDragNode.X = Math.Max(0, mDragNode.X + move.X);
                mDragNode.Y = Math.Max(0, mDragNode.Y + move.Y);
                if (NodeDragging != null)
                {
                    // The event reports the raw move, not the clamped change.
                    NodeDragging(this, new NodeDraggingEventArgs(new[] { mDragNode }, move.X, move.Y));
                }
            }
            else if (mDragConnection != null)
            {
                if (ConnectionDragging != null)
                {
                    ConnectionDragging(this, new ConnectionDraggingEventArgs(mDragConnector, mDragConnection) { DragPoint = point });
                }
                ShowFeedback(FindConnectorAt(point));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (mDragNode != null)
            {
                NodeViewModel node = mDragNode;
                // The drag state is cleared before the event is raised, so a handler sees no drag
                // in progress.
                mDragNode = null;
                if (NodeDragCompleted != null)
                {
                    NodeDragCompleted(this, new NodeDragCompletedEventArgs(new[] { node }));
                }
            }
            else if (mDragConnection != null)
            {
                ShowFeedback(null);
                // The target is the connector under the release point, or null away from all
                // spots; the handler decides what to do with the connection.
                ConnectionDragCompletedEventArgs args = new ConnectionDragCompletedEventArgs(mDragConnector, mDragConnection, FindConnectorAt(e.GetPosition(this)));
                mDragConnection = null;
                mDragConnector = null;
                if (ConnectionDragCompleted != null)
                {
                    ConnectionDragCompleted(this, args);
                }
            }
            // Capture is released on every button release, including a plain click.
            ReleaseMouseCapture();
        }
    }
}
