/*
 * Drives the preview page of one quiz before it is taken. Init takes the active quiz and its
 * project from AppSession.Assessment, resets the assessment state, and makes that project active.
 * It then starts loading the question and the user's trial history. The controller follows the
 * quiz, the project, and the download progress of the project and each take. View events switch
 * scenes, queue project or report downloads, and open the result panel or a report file. After
 * each view update, trackers that have ended are unsubscribed.
 */
using UnityEngine.SceneManagement;
using Dravinor.Views;
using Dravinor.Models;
using UnityEngine;
using Dravinor.Tasks;
using System.Collections;

namespace Dravinor.Controllers
{

	public class AssessmentPreviewController : Controller<AssessmentPreviewView>
	{
		private QuizModel quiz;
		private ProjectModel project;

		protected override void Init()
		{
			this.quiz = AppSession.Assessment.activeQuiz;
			this.project = AppSession.Assessment.activeQuiz.project;
			AppSession.Assessment.Reset();

			AppSession.CurrentWorkspace.SetActiveProjectById(this.quiz.ProjectID);
			AppSession.Assessment.LoadQuestion().StartAsCoroutine();
			this.LoadHistory();
		}

		protected override void RegisterModels()
		{
			this.SubscribeTo(this.quiz);
			this.SubscribeTo(this.project);
			this.RegisterProgressTrackers();
		}

		private void RegisterProgressTrackers()
		{
			// Download Project Task
			var projectDownloadTask = this.project.GetRunningTask(TaskType.FileDownload);
			// With no running download the null-conditional yields null, and that null is what
			// gets passed to SubscribeTo.
			this.SubscribeTo(projectDownloadTask?.Progress, false);

			// Get User Takes (and their any history download)
			foreach (var take in this.quiz.userTakes)
			{
				// Each take may have its own download in flight. DownloadReport below queues one
				// under the take as FileDownload, and this lookup finds it.
				var takeDownloadTask = take.GetRunningTask(TaskType.FileDownload);
				this.SubscribeTo(takeDownloadTask?.Progress, false);
			}
		}

		protected override AssessmentPreviewView InstantiateView()
		{
			return new AssessmentPreviewView(this.primaryUIDocument);
		}

		protected override void RegisterViewEvents()
		{
			this.View.EvtBackToAssessmentPage += this.BackToAssessmentPage;
			this.View.EvtViewProject += this.OnViewProject;
			this.View.EvtStartQuiz += this.StartQuiz;
			this.View.EvtDownloadProject += this.DownloadProject;
			this.View.EvtLoadHistory += this.LoadHistory;
			this.View.EvtDownloadReport += this.DownloadReport;
			this.View.EvtViewReport += this.OnViewReport;
			this.View.EvtOpenReport += this.OnOpenReport;
		}


		private void OnOpenReport(string filePath)
		{
			Application.OpenURL($"file:///{filePath}");
		}

		private void OnViewReport(QuizTakeModel take)
		{
			// A fresh tracker is used that nothing subscribes to. The result panel opens only
			// after the take's details have been fetched.
			take.GetTakeDetail(new ProgressTracker())
				.Then(() => this.View.ShowResultInfoPanel(take)).Start();
		}

		private void DownloadReport(QuizTakeModel take)
		{
			// The report download is queued with the take as owner and FileDownload as its type,
			// and its tracker is followed until UpdateAfterView sees it end.
			var task = take.DownloadReport().AsSequentialTask();
			task.Queue(take, TaskType.FileDownload, $"Download quiz trial report");
			this.SubscribeTo(task.Progress, false);
		}

		private void LoadHistory()
		{
			// Reads the session's active quiz, which Init also copied into this.quiz.
			var quiz = AppSession.Assessment.activeQuiz;
			this.StartCoroutine(quiz.LoadTrialHistory());
		}

		private void DownloadProject()
		{
			// Download/Sync project
			var task = this.project.DownloadAssetsTask();
			// The project is the task's owner, which lets RegisterProgressTrackers find this
			// download by FileDownload type.
			task.Queue(this.project, TaskType.FileDownload, $"Download project {project.Name}");
			this.SubscribeTo(task.Progress, false);
		}


		private void BackToAssessmentPage()
		{
			SceneManager.LoadScene("DravinorGallery");
		}

		private void OnViewProject()
		{
			AppSession.CurrentWorkspace.SetActiveProjectById(this.project.Id);
			SceneManager.LoadScene("DravinorTheater");
		}

		public void OnCloseModal()
		{
		}

		private void StartQuiz()
		{
			SceneManager.LoadScene("AssessmentGame");
		}

		protected override void UpdateAfterView()
		{
			foreach (var progressTracker in this.ListSubscribed<ProgressTracker>())
			{
				if (progressTracker.IsEnded)
				{
					this.UnsubscribeTo(progressTracker);
				}
			}
		}
	}
}
