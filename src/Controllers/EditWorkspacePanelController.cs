/*
 * Edits the user's active workspace from a panel: adding a member, deleting the workspace, and
 * setting its thumbnail. Member and delete requests run as coroutines, each with a fresh
 * ProgressTracker. The tracker's IsSuccessful decides which message the view shows. After a
 * success the message stays visible for 1.5 seconds and then the panel hides. A thumbnail is
 * stored in the current workspace's local file and then uploaded.
 */
using System;
using System.Collections.Generic;
using Dravinor.Models;
using Dravinor.Networking;
using Dravinor.Tasks;
using Dravinor.Views;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UIElements;

namespace Dravinor.Controllers
{
	public class EditWorkspacePanelController : Controller<EditWorkspacePanelView>
	{
		private UserModel userModel;
		private GalleryWorkspaceController galleryWorkspaceParentController;

		protected override void Init()
		{
			// Captured once in Init. AddMember and DeleteWorkspace read ActiveWorkspace from this
			// user at the time they run.
			this.userModel = AppSession.CurrentUser;
			this.galleryWorkspaceParentController = this.ParentController as GalleryWorkspaceController;
		}

		protected override void RegisterModels()
		{
			this.SubscribeTo(this.userModel);
		}

		protected override EditWorkspacePanelView InstantiateView()
		{
			return new EditWorkspacePanelView(this.primaryUIDocument);
		}

		protected override void RegisterViewEvents()
		{
			this.View.AddMember += this.AddMember;
			this.View.DeleteWorkspace += this.DeleteWorkspace;
			this.View.UpdateThumbnail += this.SetThumbnail;
		}

		protected override void UpdateOnChange()
		{
		}

		IEnumerator<object> AddMemberCoroutine(ProgressTracker progressTracker, string email, string role)
		{
			string returnString = "";
			// Both callbacks store the server's string result with the surrounding quotes trimmed,
			// so "\"ok\"" becomes ok.
			yield return userModel.ActiveWorkspace.AddMember(
				progressTracker, 
				email, 
				role, 
				webRequest => returnString = webRequest.GetResult<string>().Trim('"'), 
				webRequest => returnString = webRequest.GetResult<string>().Trim('"'));
			this.View.SetResultString(returnString, progressTracker.IsSuccessful);
			// On failure the panel stays open and shows the returned message.
			if (progressTracker.IsSuccessful)
			{
				yield return new WaitForSeconds(1.5f);
				this.View.HidePanel();
			}
		}

		private void AddMember(string email, string role)
		{
			this.AddMemberCoroutine(new ProgressTracker(), email, role).StartAsCoroutine();
		}

		IEnumerator<object> DeleteWorkspaceCoroutine(ProgressTracker progressTracker)
		{
			// The workspace is taken before Delete, so a change of the active workspace during the
			// request does not affect which one is deleted.
			WorkspaceModel workspace = userModel.ActiveWorkspace;
			yield return workspace.Delete(progressTracker);
			if (progressTracker.IsSuccessful)
			{
				this.View.SetResultString("Workspace deleted successfully.", true);
				yield return new WaitForSeconds(1.5f);
				this.View.HidePanel();
			}
			else
			{
				this.View.SetResultString("Error deleting workspace.", false);
			}
		}

		private void DeleteWorkspace()
		{
			this.DeleteWorkspaceCoroutine(new ProgressTracker()).StartAsCoroutine();
		}

		public void SetThumbnail(string filepath)
		{
			// Uses AppSession.CurrentWorkspace, while members and deletion use the user's
			// ActiveWorkspace. The local thumbnail file is filled first, then the server upload
			// starts without being awaited.
			AppSession.CurrentWorkspace.ThumbnailFile.CopyDataFrom(filepath);
			
			
			Logger.LogDebug($"Thumbnail saved to {AppSession.CurrentWorkspace.ThumbnailFile.LocalPath}");
			AppSession.CurrentWorkspace.SaveThumbnailToServer().Start();
		}
	}
}
