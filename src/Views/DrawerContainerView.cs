/*
 * Coordinates the DrawerApp elements found under the root. Init collects them once, subscribes to
 * their open and close events, and dismisses each one. Opening a drawer shows it, sizes its parent
 * when it is Relative, chooses the transition duration and can close other drawers on the same
 * side. The opposite side's drawers are then dismissed. A trickle-down click handler on the root
 * starts a short delayed coroutine that dismisses every drawer when the click fell outside all
 * drawers and excluded elements. Any drawer state change stops that coroutine, which is kept in a
 * shared field.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dravinor.Tasks;
using Dravinor.UIComponent;
using UnityEngine;
using UnityEngine.UIElements;
namespace Dravinor.Views
{
    public class DrawerContainerView : View
    {
        //consts
        public static readonly string NO_EFFECT_CLICK_OUTSIDE_CLASS = "no-effect-click-outside";

        //vars
        private IEnumerator clickOutsideDrawerCoroutine;
        /// <summary>
        /// Init replaces this list. Drawers added to the tree later are not tracked.
        /// </summary>
        private List<DrawerApp> drawerAppList = new List<DrawerApp>();

        public DrawerContainerView(UIDocument uiDocument, string rootVisualElementId = null, string viewId = null) : base(uiDocument, rootVisualElementId, viewId)
        {
        }

        public DrawerContainerView(VisualElement rootVisualElement, string viewId = null) : base(rootVisualElement, viewId)
        {
        }

        public DrawerContainerView(VisualTreeAsset visualTreeAsset, string viewId = null) : base(visualTreeAsset, viewId)
        {
        }

        protected override void Init()
        {
            drawerAppList = RootVisualElement.Query<DrawerApp>().ToList();

            drawerAppList.ForEach(drawer =>
            {
                drawer.EvtOpenChanged += (mode, isBringToFront) =>
                {
                    ChangeStatusDrawer(drawer, true, mode, isBringToFront);
                    // The argument is true when the opening drawer is not on the Left. Opening a
                    // Right drawer therefore dismisses every Left drawer, and opening a Left
                    // drawer dismisses every Right drawer.
                    CollapseDrawersOfPlacement(drawer.Placement != DrawerApp.PlacementVariants.Left);
                };
                drawer.EvtCloseChanged += () =>
                {
                    ChangeStatusDrawer(drawer, false);
                };

                drawer.Dismiss(null, true);
            });
        }

        /// <summary>
        /// After dismissing, the parent of a Relative drawer collapses to width 0 only when no
        /// drawer with the same placement in that parent's subtree is open.
        /// </summary>
        private static void CloseDrawer(DrawerApp drawer)
        {
            drawer.Dismiss();
            if (HasChildDrawerOpen(drawer) == false && drawer.Relative)
            {
                drawer.parent.style.width = 0;
            }
        }

        /// <summary>
        /// Ignores the drawer itself and looks only at other tracked drawers with the same
        /// placement.
        /// </summary>
        private bool HasDrawerOpen(DrawerApp drawer)
        {
            return drawerAppList.Exists(drawerApp => drawer != drawerApp && drawerApp.Placement == drawer.Placement && drawerApp.IsOpen);
        }

        /// <summary>
        /// Searches the drawer's parent subtree, which includes the drawer itself.
        /// </summary>
        private static bool HasChildDrawerOpen(DrawerApp drawer)
        {
            return drawer.parent.Query<DrawerApp>().ToList().Exists(drawerApp => drawerApp.Placement == drawer.Placement && drawerApp.IsOpen);
        }

        private void CollapseDrawersOfPlacement(bool isPlacementLeft)
        {
            if (isPlacementLeft)
            {
                drawerAppList.ForEach(drawer =>
                {
                    if (drawer.Placement == DrawerApp.PlacementVariants.Left)
                    {
                        drawer.Dismiss(null, true);
                    }
                });
            }
            else
            {
                drawerAppList.ForEach(drawer =>
                {
                    if (drawer.Placement == DrawerApp.PlacementVariants.Right)
                    {
                        drawer.Dismiss(null, true);
                    }
                });
            }
        }

        private void ChangeStatusDrawer(DrawerApp activeDrawer, bool openStatus, DrawerApp.StateOpenVariants mode = DrawerApp.StateOpenVariants.KeepOthers, bool isBringToFront = true)
        {
            if (openStatus)
            {
                activeDrawer.Show();
                if (activeDrawer.Relative)
                {
                    // Right drawers get a fixed width of 520. Any other placement parses Width
                    // with int.Parse, so Width must hold an integer string.
                    activeDrawer.parent.style.width = (activeDrawer.Placement == DrawerApp.PlacementVariants.Right) ? 520 : int.Parse(activeDrawer.Width);
                }

                if (isBringToFront)
                {
                    activeDrawer.BringToFront();
                }
            }

            // Cancels a pending click-outside check so it cannot dismiss drawers right after this
            // open or close.
            if (clickOutsideDrawerCoroutine != null)
            {
                clickOutsideDrawerCoroutine.StopAsCoroutine();
            }

            if (openStatus && HasDrawerOpen(activeDrawer))
            {
                if (openStatus)
                {
                    // Swapping between drawers on the same side is instant, with 0 s transitions.
                    // The first open and every close animate over 0.7 s: the fade-out's end hides
                    // a closed drawer.
                    activeDrawer.style.transitionDuration = new List<TimeValue>
                    {
                        new (0, TimeUnit.Second)
                    };
                    if (activeDrawer.Relative)
                    {
                        activeDrawer.parent.style.transitionDuration = new List<TimeValue>
                        {
                            new (0, TimeUnit.Second)
                        };
                    }
                }
            }
            else
            {
                activeDrawer.style.transitionDuration = new List<TimeValue>
                {
                    new (0.7f, TimeUnit.Second)
                };
                if (activeDrawer.Relative)
                {
                    activeDrawer.parent.style.transitionDuration = new List<TimeValue>
                    {
                        new (0.7f, TimeUnit.Second)
                    };
                }

                // The else branch also handles a first open. The width collapse is therefore
                // limited to closes where no same-side drawer under the parent is still open.
                if (!openStatus && HasChildDrawerOpen(activeDrawer) == false && activeDrawer.Relative)
                {
                    activeDrawer.parent.style.width = 0;
                }
            }

            // With CloseOthers, any other same-side drawer still fully visible (opacity 1) is
            // closed.
            if (openStatus && mode == DrawerApp.StateOpenVariants.CloseOthers)
            {
                drawerAppList.ForEach(drawer =>
                {
                    if (drawer != activeDrawer && activeDrawer.Placement == drawer.Placement && drawer.style.opacity == 1)
                    {
                        CloseDrawer(drawer);
                    }
                });
            }
        }

        private void DismissAllDrawers()
        {
            drawerAppList.ForEach(drawer =>
            {
                drawer.Dismiss(null, true);
            });
        }

        /// <summary>
        /// Unlike the static overload, this checks every tracked drawer regardless of placement or
        /// parent.
        /// </summary>
        private bool HasChildDrawerOpen()
        {
            return drawerAppList.Any(drawerApp => drawerApp.IsOpen);
        }

        protected override void RegisterCallbacks()
        {
            // Trickle-down lets the root see every click before the target's own handlers do.
            RootVisualElement.RegisterCallback<ClickEvent>(NonDrawerElementClickEventHandler, TrickleDown.TrickleDown);
        }

        private void NonDrawerElementClickEventHandler(ClickEvent evt)
        {
            var ve = evt.target as VisualElement;

            clickOutsideDrawerCoroutine = ClickOutSideDrawerHandler(ve);
            clickOutsideDrawerCoroutine.StartAsCoroutine();
        }

        private IEnumerator ClickOutSideDrawerHandler(VisualElement ve)
        {
            // Waits about five frames, roughly 0.083 s at 60 fps. A click that opens or closes a
            // drawer runs ChangeStatusDrawer within that time and stops this coroutine.
            yield return new WaitForSeconds(Time.deltaTime * 5f);

            var panel = ve.panel;

            // Dismisses all drawers only when a drawer is open and the click target is still
            // attached to a panel. The target must also be neither a DrawerApp nor inside one,
            // must not be named "project-action-button", and must not carry
            // NO_EFFECT_CLICK_OUTSIDE_CLASS.
            if (HasChildDrawerOpen() && ve.FindFirstParentOfType<DrawerApp>() == null && panel != null && !(ve is DrawerApp) && ve.name != "project-action-button" && !ve.ClassListContains(NO_EFFECT_CLICK_OUTSIDE_CLASS))
            {
                DismissAllDrawers();
            }
        }

        /// <summary>
        /// The container has no model to show, so Display does nothing.
        /// </summary>
        public override void Display(in object obj)
        {
        }
    }
}
