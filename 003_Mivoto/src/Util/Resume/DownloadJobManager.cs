/*
 * Keeps the ordered list of download jobs shown to the user and persists it as JSON. Save writes
 * the whole list. Restore cancels and drops the current jobs, rebuilds the saved ones through the
 * injected factories, keeps those neither Done nor CanceledPending and reconnects each
 * ResumeDownloadJob to its DownloadJob, since the Reporter link is not serialized. Prioritize and
 * AllocateDownloadJob decide the list order.
 */
using Mivoto.Interfaces.Resume;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UIParts;

namespace Mivoto.Util.Resume {
	public class DownloadJobManager : IManageProceeders {
		private readonly Func<DownloadJob> _downloadJobCreator;
		private readonly Func<ResumeDownloadJob> _resumeDownloadJobCreator;

		public ObservableCollection<DownloadJob> List { get; } = new ObservableCollection<DownloadJob>();
		public ObservableCollection<Proceeder> Proceeders { get; } = new ObservableCollection<Proceeder>();

		public DownloadJobManager(
			Func<DownloadJob> downloadJobCreator,
			Func<ResumeDownloadJob> resumeDownloadJobCreator
		) {
			_downloadJobCreator = downloadJobCreator;
			_resumeDownloadJobCreator = resumeDownloadJobCreator;
		}

		public string Save() {
			return JsonConvert.SerializeObject(new Ser { List = List.ToArray() });
		}

		public void Restore(string json) {
			foreach(var item in List) {
				item.Cancel();
			}
			List.Clear();

			if (!string.IsNullOrWhiteSpace(json)) {
				// The resolver builds both types through the injected factories, so each gets its
				// constructor arguments rather than a bare default construction.
				var des = JsonConvert.DeserializeObject<Ser>(json, new JsonSerializerSettings{
					ContractResolver = new CustomContractResolver()
						.WithObjectCreator<DownloadJob>(() => _downloadJobCreator())
						.WithObjectCreator<ResumeDownloadJob>(() => _resumeDownloadJobCreator())
				});

				foreach (var item in des.List.Where(it => !it.Done && it.CurrentMode != global::UIParts.StormUploadStatusControl.Mode.CanceledPending)) {
					List.Add(item);
					if (item.Job != null) {
						item.Job.Reporter = item;
						item.Job.Reporter.CurrentMode = default(global::UIParts.StormUploadStatusControl.Mode); // Progress にするといきなり再開行きになる
						item.Job.Reporter.UpdateUI();
					}
				}
			}
		}

		public void Prioritize(DownloadJob item) {
			var index = List.IndexOf(item);
			// An item already first (index 0) or not in the list (-1) is not moved, but in every
			// case the other jobs in Progress are suspended.
			if (index >= 1) {
				List.Move(index, 0);
			}

			foreach(var other in List.Where(o=>o!= item)) {
				if (other.CurrentMode == global::UIParts.StormUploadStatusControl.Mode.Progress) {
					other.Suspend();
				}
			}
		}

		public DownloadJob AllocateDownloadJob(bool prepend = false) {
			var item = _downloadJobCreator();
			if (prepend) {
				List.Insert(0, item);
			} else { 
				List.Add(item);
			}
			return item;
		}

		public void ClearFinishedJobs() {
			// ToArray snapshots the finished jobs, since removing from the collection while
			// enumerating it would throw.
			foreach(var item in List.Where(it=>it.Done).ToArray()) {
				List.Remove(item);
			}
		}

		class Ser {
			[JsonProperty]
			public DownloadJob[] List;
		}
	}
}
