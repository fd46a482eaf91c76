/*
 * Lays out a viewport as a complete binary tree of split panes and places sub-views into its leaf
 * panes. InitializePanels must run first: it clears the viewport and builds a CompleteBinaryTree
 * with heap numbering (root "1", children of p are 2p and 2p + 1), where ids up to panelCount - 1
 * become ScreenSplitter elements and the rest become content panes. AddSubView fills leaves.
 * SetupSplitscreens pushes saved settings from each child id onto its parent's splitter, and
 * OverrideSplitscreenSettingWithSplitterProperties copies splitter state back into a setting. The
 * leaf list is computed once per tree and cached until the next InitializePanels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dravinor.Data;
using Dravinor.ViewModels;
using Dravinor.UIComponent;
using Dravinor.Models;
using Dravinor.Views;
using UnityEngine.UIElements;
using Unity.Mathematics;
using UnityEngine;

// ReSharper disable once CheckNamespace
namespace Dravinor.Views
{
    public class SplitscreenPanelView : View, ICompositeView
    {
        /// <summary>
        /// Static, so every instance shares it. The first ScreenSplitter setting applied through
        /// Node.ApplySetting receives it and resets it to false. Later splitters in the same or
        /// later passes get false until it is set again.
        /// </summary>
        public static bool ReInitializeDimensionsFlag;
        /// <summary>
        /// Starts with an empty handler, so invoking it needs no null check even when nobody has
        /// subscribed.
        /// </summary>
        public event Action<string, bool> EvtToggleSplitscreenComponentVisibilityFromAssetId = (_, _) => { };
        /// <summary>
        /// Set in Init from the child element named by VIEWPORT; the whole tree is built inside it.
        /// </summary>
        public VisualElement Viewport { get; private set; }

        private const string VIEWPORT = "Viewport";
        /// <summary>
        /// Null until InitializePanels is called with a positive count, and every member that reads
        /// SplitscreenContentNodes depends on it.
        /// </summary>
        private CompleteBinaryTree layoutViewTree;

        /// <summary>
        /// Leaf nodes of layoutViewTree in left-to-right visual order. An empty cache triggers a
        /// fresh walk, so a tree with leaves is walked once until InitializePanels clears the
        /// cache.
        /// </summary>
        private List<Node> SplitscreenContentNodes
        {
            get
            {
                if (splitscreenContentNodesCached.Count != 0)
                    return splitscreenContentNodesCached;
                return splitscreenContentNodesCached = layoutViewTree.GetLeafList();
            }
        }

        private List<Node> splitscreenContentNodesCached = new();

        /// <summary>
        /// All three constructors hand their arguments to View unchanged.
        /// </summary>
        public SplitscreenPanelView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) :
            base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public SplitscreenPanelView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public SplitscreenPanelView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        protected override void Init()
        {
            Viewport = RootVisualElement.Q<VisualElement>(VIEWPORT);
        }

        protected override void RegisterCallbacks()
        {
        }

        public override void Display(in object obj)
        {
        }

        /// <summary>
        /// Views that do not implement ISplitScreenView are ignored. The leaf whose PanelId equals
        /// the setting's Id is preferred; otherwise the first unfilled leaf in visual order is
        /// used. The chosen leaf's id is written back into EditedSplitscreen, so the setting
        /// records where the view was placed.
        /// </summary>
        public void AddSubView(View subView)
        {
            if (subView is not ISplitScreenView splitScreenSubView) return;
            SplitscreenViewModel splitscreenSettingViewModel = splitScreenSubView.SplitscreenSetting;
            Node emptyNode = SplitscreenContentNodes.Find(node => node.PanelId == splitscreenSettingViewModel.Id) ??
                             SplitscreenContentNodes.Find(node => node.PanelId == GetAvailablePanelId());
            splitscreenSettingViewModel.EditedSplitscreen.PanelId = emptyNode.PanelId;
            emptyNode.AddContent(subView);
        }

        /// <summary>
        /// Fills in settings for parent ids that have both children present but no entry of their
        /// own, walking ids downward from startCalculateIndex to 2. A synthesized parent gets
        /// FixPaneIndex 0, the orientation opposite to the child examined, and the larger of the
        /// two child dimensions. Example: with only entries 4 and 5, i = 5 is odd, parent 2 is
        /// missing and 4 exists, so entry 2 is added. Entry 1 is not added because 3 is absent.
        /// </summary>
        private static void CalculateMissingDimensions(int startCalculateIndex,
            Dictionary<int, SplitscreenSettingModel> splitscreenDict)
        {
            for (int i = startCalculateIndex; i > 0; i--)
            {
                // Id 1 is the root and has no parent, so the walk stops there.
                if (i <= 1)
                {
                    break;
                }

                // Odd ids are right children, with parent (i - 1) / 2 and left sibling i - 1; for
                // example i = 7 gives parent 3 and sibling 6.
                if (i % 2 == 1
                    && splitscreenDict.TryGetValue(i, out SplitscreenSettingModel rightSibling)
                    && !splitscreenDict.ContainsKey((i - 1) / 2)
                    && splitscreenDict.ContainsKey(i - 1))
                {
                    // i is right child -> formulate parent
                    splitscreenDict.Add((i - 1) / 2,
                        new SplitscreenSettingModel
                        {
                            PanelId = ((i - 1) / 2).ToString(),
                            FixPaneIndex = 0,
                            SplitViewOrientation = rightSibling.SplitViewOrientation == TwoPaneSplitViewOrientation.Horizontal ? TwoPaneSplitViewOrientation.Vertical : TwoPaneSplitViewOrientation.Horizontal,
                            Dimension = math.max(rightSibling.Dimension, splitscreenDict[i - 1].Dimension)
                        });
                    // Restarts the downward walk from the new parent, so that parent can in turn
                    // produce its own parent.
                    CalculateMissingDimensions((i - 1) / 2, splitscreenDict);
                }
                else if (i % 2 == 0
                         && splitscreenDict.TryGetValue(i, out SplitscreenSettingModel leftSibling)
                         && !splitscreenDict.ContainsKey(i / 2)
                         && splitscreenDict.ContainsKey(i + 1))
                {
                    // i is left child -> formulate parent
                    splitscreenDict.Add(i / 2, new SplitscreenSettingModel
                    {
                        PanelId = (i / 2).ToString(),
                        FixPaneIndex = 0,
                        SplitViewOrientation = leftSibling.SplitViewOrientation == TwoPaneSplitViewOrientation.Horizontal ? TwoPaneSplitViewOrientation.Vertical : TwoPaneSplitViewOrientation.Horizontal,
                        Dimension = math.max(leftSibling.Dimension, splitscreenDict[i + 1].Dimension)
                    });
                    CalculateMissingDimensions(i / 2, splitscreenDict);
                }
            }
        }

        /// <summary>
        /// Settings are keyed by child panel id: the model stored at id k is applied to the
        /// splitter at k / 2. Both children of a splitter therefore apply to it, and the one later
        /// in the apply order is applied last.
        /// </summary>
        public void SetupSplitscreens(List<SplitscreenSettingModel> splitscreenSettingModels)
        {
            // To evade dimension propagation issue.
            if (splitscreenSettingModels.Count == 0) return;
            // This query is lazy, so it is run when the dictionary is filled.
            IOrderedEnumerable<SplitscreenSettingModel> orderedDescending =
                splitscreenSettingModels.Cast<SplitscreenSettingModel>()
                    .OrderByDescending(model => model.PanelId); //assume panelId is integer
            // Keyed by the parsed integer id; int.Parse throws for a PanelId that is not an
            // integer.
            var splitscreenDict = new Dictionary<int, SplitscreenSettingModel>();
            foreach (SplitscreenSettingModel model in orderedDescending)
            {
                // TryAdd keeps the first model for a repeated id, meaning the first in descending
                // string order. The sort is stable, so equal strings keep their input order.
                splitscreenDict.TryAdd(int.Parse(model.PanelId), model);
            }

            // Starts from the numerically largest id, so every stored id is covered by the walk.
            // Example: for ids "9" and "12", the walk starts at 12.
            CalculateMissingDimensions(splitscreenDict.Keys.Max(),
                splitscreenDict);
            // Ordering is by string, so "10" is applied before "2". Models with id 1 are skipped
            // because the root has no parent splitter.
            foreach (SplitscreenSettingModel splitscreenModel in splitscreenDict.Values.Cast<SplitscreenSettingModel>()
                         .OrderBy(splitscreenModel => splitscreenModel.PanelId))
            {
                if (!int.TryParse(splitscreenModel.PanelId, out int panelIdInt) || panelIdInt <= 1) continue;
                // Ids outside the built tree are ignored. If id / 2 names a leaf, ApplySetting
                // does nothing because a leaf's element is not a ScreenSplitter.
                if (layoutViewTree.Nodes.TryGetValue((panelIdInt / 2).ToString(), out Node parentNode))
                {
                    parentNode.ApplySetting(splitscreenModel);
                }
            }
        }

        public void RegisterSubviewEvents(View subView)
        {
        }

        /// <summary>
        /// Rebuilds the layout from scratch, dropping existing viewport children and the cached
        /// leaf list before a new tree is built. With panelCount 0 or less the viewport stays empty
        /// and layoutViewTree keeps its previous value. With panelCount 1 the root itself is a
        /// content pane and no splitter is created.
        /// </summary>
        public void InitializePanels(int panelCount, TwoPaneSplitViewOrientation startOrientation,
            bool isLeft = true)
        {
            Viewport.Clear();
            splitscreenContentNodesCached.Clear();
            if (panelCount <= 0) return;
            layoutViewTree = new CompleteBinaryTree(panelCount, Viewport, startOrientation, isLeft);
        }

        #region Split Screen

        /// <summary>
        /// Returns the id of the first leaf in visual order that has no content and has a parent,
        /// or null when none qualifies. An empty leaf without a parent is logged and skipped.
        /// </summary>
        private string GetAvailablePanelId()
        {
            foreach (Node splitscreenNode in SplitscreenContentNodes)
            {
                if (!splitscreenNode.IsFilledWithContent())
                {
                    if (splitscreenNode.Parent != null)
                    {
                        return splitscreenNode.PanelId;
                    }

                    Logger.LogError("Cannot find parent node of nodeId : " + splitscreenNode.PanelId);
                }
            }

            return null;
        }

        /// <summary>
        /// Uses the same test as GetAvailablePanelId but collects every match. For example, three
        /// empty panels built with isLeft true yield "4", "5", "3".
        /// </summary>
        public List<string> GetAllAvailablePanelIds()
        {
            List<string> availableIds = new();
            foreach (Node splitscreenNode in SplitscreenContentNodes)
            {
                if (splitscreenNode.IsFilledWithContent()) continue;
                if (splitscreenNode.Parent != null)
                {
                    availableIds.Add(splitscreenNode.PanelId);
                }
            }

            return availableIds;
        }

        /// <summary>
        /// Searches only leaves, so an unknown or internal id yields Horizontal.
        /// </summary>
        public TwoPaneSplitViewOrientation GetNodeOrientation(string panelId)
        {
            Node targetPanelNode = SplitscreenContentNodes.Find(node => node.PanelId == panelId);
            if (targetPanelNode != null)
            {
                return targetPanelNode.Orientation;
            }

            return TwoPaneSplitViewOrientation.Horizontal;
        }

        /// <summary>
        /// Builds the nodes and their visual elements together. Each Node constructor attaches its
        /// element under its parent's element, so a parent must exist before its children, which
        /// the breadth-first queue ensures. Nodes maps every panel id, splitter or leaf, to its
        /// node.
        /// </summary>
        private class CompleteBinaryTree
        {
            public readonly Dictionary<string, Node> Nodes = new();
            public Node RootNode { get; private set; }

            /// <summary>
            /// Ids are handed out in breadth-first order, two per dequeued parent, so node p
            /// receives 2p and 2p + 1. The root hangs from a placeholder node "0" whose element is
            /// the viewport, which puts the root's element directly into the viewport.
            /// </summary>
            public CompleteBinaryTree(int leavesCount, VisualElement viewport,
                TwoPaneSplitViewOrientation startOrientation, bool isLeft = true)
            {
                List<int> layoutTree =
                    new(Enumerable.Range(1,
                        leavesCount * 2 - 1)); // Complete Binary Tree => 2 ^ n - 1 = leavesCount * 2 - 1
                // The root is a splitter only when there are at least two leaves.
                RootNode = new Node(layoutTree[0].ToString(), startOrientation,
                    new Node("0", startOrientation, null)
                    {
                        RootVisualElement = viewport
                    }, leavesCount > 1);
                Nodes.Add(RootNode.PanelId, RootNode);
                Queue<Node> parentNodes = new();
                parentNodes.Enqueue(RootNode);
                int index = 1;
                // Ids up to this value become splitters and the rest become leaves. Example: 3
                // leaves give ids 1..5 and firstLeafIndex 2, so 1 and 2 are splitters and 3, 4, 5
                // are leaves.
                int firstLeafIndex = (layoutTree.Count) - leavesCount;
                // Leaves are enqueued too, but the loop ends as soon as all ids are used, before
                // any leaf is dequeued and given children.
                while (index < layoutTree.Count)
                {
                    Node parentNode = parentNodes.Dequeue();
                    Node childrenNode;
                    if (isLeft)
                    {
                        if (index < layoutTree.Count)
                        {
                            // After the post-increment, index equals the new child's id, so both
                            // the orientation and the leaf test use that id.
                            childrenNode = new Node((layoutTree[index++]).ToString(),
                                GetOrientationFromNodeIndex(index, startOrientation), parentNode,
                                index <= firstLeafIndex);
                            parentNode.Left = childrenNode;
                            parentNodes.Enqueue(parentNode.Left);
                            Nodes.Add(childrenNode.PanelId, childrenNode);
                        }

                        if (index < layoutTree.Count)
                        {
                            childrenNode = new Node((layoutTree[index++]).ToString(),
                                GetOrientationFromNodeIndex(index, startOrientation), parentNode,
                                index <= firstLeafIndex);
                            parentNode.Right = childrenNode;
                            parentNodes.Enqueue(parentNode.Right);
                            Nodes.Add(childrenNode.PanelId, childrenNode);
                        }
                    }
                    else
                    {
                        // Mirror of the branch above: the right child takes the lower id 2p and
                        // the left takes 2p + 1. The parent relation by id still holds, but the
                        // visual order is reversed.
                        if (index < layoutTree.Count)
                        {
                            childrenNode = new Node((layoutTree[index++]).ToString(),
                                GetOrientationFromNodeIndex(index, startOrientation), parentNode,
                                index <= firstLeafIndex);
                            parentNode.Right = childrenNode;
                            parentNodes.Enqueue(parentNode.Right);
                            Nodes.Add(childrenNode.PanelId, childrenNode);
                        }

                        if (index < layoutTree.Count)
                        {
                            childrenNode = new Node((layoutTree[index++]).ToString(),
                                GetOrientationFromNodeIndex(index, startOrientation), parentNode,
                                index <= firstLeafIndex);
                            parentNode.Left = childrenNode;
                            parentNodes.Enqueue(parentNode.Left);
                            Nodes.Add(childrenNode.PanelId, childrenNode);
                        }
                    }
                }
            }

            /// <summary>
            /// Orientation alternates by depth, where depth is floor(log2 id). Ids 2 and 3 (depth
            /// 1) get the opposite of startOrientation, and ids 4 to 7 (depth 2) get it back; the
            /// root uses startOrientation directly.
            /// </summary>
            private static TwoPaneSplitViewOrientation GetOrientationFromNodeIndex(int index,
                TwoPaneSplitViewOrientation startOrientation)
            {
                if ((int)Math.Log(index, 2) % 2 == 0)
                {
                    return startOrientation;
                }
                else
                {
                    return startOrientation == TwoPaneSplitViewOrientation.Horizontal
                        ? TwoPaneSplitViewOrientation.Vertical
                        : TwoPaneSplitViewOrientation.Horizontal;
                }
            }
            /// <summary>
            /// Collects leaves by following Left before Right, which is visual order rather than id
            /// order when isLeft is false.
            /// </summary>
            public List<Node> GetLeafList()
            {
                List<Node> leafNodes = new();
                GetLeafList(RootNode, in leafNodes);
                return leafNodes;
            }

            private static void GetLeafList(Node root, in List<Node> currLeafList)
            {
                // A node with neither child is a leaf. Internal nodes from the constructor always
                // have both children, since ids 2p and 2p + 1 exist exactly when p is at most
                // leavesCount - 1.
                if (root.Left == null && root.Right == null)
                {
                    // leaf node
                    currLeafList.Add(root);
                    return;
                }

                GetLeafList(root.Left, currLeafList);
                GetLeafList(root.Right, currLeafList);
            }
        }

        /// <summary>
        /// One pane of the layout: an internal node owns a ScreenSplitter, and a leaf owns a
        /// content element that receives a sub-view.
        /// </summary>
        private class Node
        {
            /// <summary>
            /// Internal nodes replace it with a splitter, leaves rename and style the default
            /// element as their content pane, and the placeholder "0" node gets the viewport
            /// through an initializer.
            /// </summary>
            public VisualElement RootVisualElement { get; set; } = new();
            public readonly Node Parent;
            public Node Left;
            public Node Right;
            /// <summary>
            /// Stays Vertical only for a node built without a parent; every other node takes the
            /// orientation passed in.
            /// </summary>
            public readonly TwoPaneSplitViewOrientation Orientation = TwoPaneSplitViewOrientation.Vertical;

            private const string CONTENT_CONTAINER = "unity-content-container";
            private const string CONTENT = "split-screen__content";
            private const string BORDER_BLACK = "border--black";
            private bool isFilledWithContent;
            public readonly string PanelId;

            /// <summary>
            /// A null parentNode creates only a placeholder holding the id, with no element
            /// attached. Otherwise the new element goes into the parent's element named
            /// CONTENT_CONTAINER when the query finds one, else directly into the parent's element.
            /// </summary>
            public Node(string id, TwoPaneSplitViewOrientation orientation, Node parentNode,
                bool isCreateChildSplitScreen = true)
            {
                PanelId = id;
                if (parentNode == null)
                {
                    return;
                }

                Parent = parentNode;
                Orientation = orientation;
                VisualElement content = parentNode.RootVisualElement.Q<VisualElement>(CONTENT_CONTAINER)
                                        ?? parentNode.RootVisualElement;
                if (isCreateChildSplitScreen)
                {
                    // The new splitter's fixed-pane size is seeded from the parent's element.
                    RootVisualElement = new ScreenSplitter(0,
                        ScreenSplitter.InitializedFixedPaneDimension(parentNode.RootVisualElement),
                        orientation);
                    if (parentNode.RootVisualElement is ScreenSplitter)
                    {
                        content.Add(RootVisualElement);
                    }
                    else
                    {
                        parentNode.RootVisualElement.Add(RootVisualElement);
                    }
                }
                else
                {
                    // The name and class mark this element so AddContent can find it later.
                    RootVisualElement.name = CONTENT;
                    RootVisualElement.AddToClassList(CONTENT);
                    RootVisualElement.AddToClassList(BORDER_BLACK);
                    content.Add(RootVisualElement);
                }


                Left = null;
                Right = null;
            }

            /// <summary>
            /// Puts the view into this node's content element and strips margins and padding from
            /// both, so the view fills the pane.
            /// </summary>
            public void AddContent(View view)
            {
                // ContentContainer
                VisualElement contentContainer = RootVisualElement.Q<VisualElement>(CONTENT);
                bool usingOwnerAsContentContainer = false;
                // When the query returns nothing but the node's own element carries the content
                // name, that element is used and sized to 100 percent.
                if (contentContainer == null && RootVisualElement.name == CONTENT)
                {
                    contentContainer = RootVisualElement;
                    usingOwnerAsContentContainer = true;
                }

                if (contentContainer == null)
                {
                    Logger.LogError($"Could not find content container in Node {PanelId}");
                    return;
                }

                contentContainer.style.backgroundColor = new StyleColor(Color.clear);
                // The background is cleared again on every geometry change, and each call
                // registers another such callback.
                contentContainer.RegisterCallback<GeometryChangedEvent>((_) =>
                {
                    contentContainer.style.backgroundColor = new StyleColor(Color.clear);
                });
                contentContainer.style.paddingLeft = 0;
                contentContainer.style.paddingRight = 0;
                contentContainer.style.paddingTop = 0;
                contentContainer.style.paddingBottom = 0;
                contentContainer.style.marginLeft = 0;
                contentContainer.style.marginRight = 0;
                contentContainer.style.marginTop = 0;
                contentContainer.style.marginBottom = 0;
                contentContainer.style.flexGrow = 1;
                contentContainer.style.alignItems = Align.Stretch;
                contentContainer.style.justifyContent = Justify.FlexStart;
                contentContainer.style.backgroundColor = new StyleColor(Color.clear);
                if (usingOwnerAsContentContainer)
                {
                    contentContainer.style.flexGrow = 1;
                    contentContainer.style.width = new Length(100, LengthUnit.Percent);
                    contentContainer.style.height = new Length(100, LengthUnit.Percent);
                }

                contentContainer.Add(view);

                // RootVisualElement
                VisualElement contentRootVE = view.RootVisualElement;
                contentRootVE.style.flexGrow = 1;
                contentRootVE.style.marginLeft = 0;
                contentRootVE.style.marginRight = 0;
                contentRootVE.style.marginTop = 0;
                contentRootVE.style.marginBottom = 0;
                contentRootVE.style.position = Position.Relative;
                contentRootVE.style.backgroundColor = new StyleColor(Color.clear);
                // Marks the pane as taken for GetAvailablePanelId and GetAllAvailablePanelIds;
                // only building a new tree produces unmarked panes again.
                isFilledWithContent = true;
            }

            /// <summary>
            /// Only splitter nodes react; leaves ignore the setting.
            /// </summary>
            public void ApplySetting(SplitscreenSettingModel splitscreenSettingModel)
            {
                if (RootVisualElement is ScreenSplitter screenSplitter)
                {
                    ScreenSplitter.ApplySplitscreenSettingToScreenSplitter(screenSplitter, splitscreenSettingModel,
                        ReInitializeDimensionsFlag);
                    ReInitializeDimensionsFlag = false;
                }
            }

            public bool IsFilledWithContent()
            {
                return isFilledWithContent;
            }
        }

        /// <summary>
        /// Reverse of SetupSplitscreens: finds the leaf named by the setting's PanelId, walks up
        /// the visual hierarchy to the nearest ScreenSplitter, and copies its properties into the
        /// model. An unknown id or a leaf with no splitter ancestor leaves the model unchanged.
        /// </summary>
        public void OverrideSplitscreenSettingWithSplitterProperties(
            SplitscreenSettingModel splitscreenSettingModel)
        {
            Node splitscreenNode = SplitscreenContentNodes.Find(panelNode => panelNode.PanelId == splitscreenSettingModel.PanelId);
            if (splitscreenNode == null)
            {
                return;
            }

            ScreenSplitter screenSplitter = FindFirstScreenSplitterParent(splitscreenNode.RootVisualElement);
            if (screenSplitter != null)
            {
                ScreenSplitter.CopyScreenSplitterPropertiesToSplitcreenSetting(screenSplitter,
                    splitscreenSettingModel);
            }
        }

        /// <summary>
        /// Checks the element itself first, then each parent in turn, returning null past the top
        /// of the hierarchy.
        /// </summary>
        private static ScreenSplitter FindFirstScreenSplitterParent(VisualElement ve)
        {
            while (true)
            {
                if (ve == null)
                {
                    return null;
                }
                if (ve is ScreenSplitter screenSplitter)
                {
                    return screenSplitter;
                }
                ve = ve.parent;
            }
        }

        /// <summary>
        /// Get TwoPaneSplitViewOrientation of the Baseline Splitter Panel
        /// </summary>
        public TwoPaneSplitViewOrientation? GetSplitViewOrientation()
        {
            // Null when no tree has been built or when the root is a single content pane rather
            // than a splitter.
            if (layoutViewTree?.RootNode?.RootVisualElement is not ScreenSplitter screenSplitter)
            {
                return null;
            }

            return screenSplitter.orientation;
        }

        #endregion
    }
}
