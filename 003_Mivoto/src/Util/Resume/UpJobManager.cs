/*
 * Keeps the ordered list of upload jobs and the proceeders collection, and saves the job list to
 * JSON and restores it. Restore cancels and clears the current jobs, then deserializes with the
 * injected factories building each UpJob and ResumeUploadJob, keeping only unfinished jobs.
 * Prioritize moves one job to the front and suspends the other running ones.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Mivoto.Interfaces.Resume;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UIParts;

namespace Mivoto.Util.Resume
{
    public class UpJobManager : IManageProceeders
    {
        public ObservableCollection<UpJob> List { get; } = new ObservableCollection<UpJob>();
        public ObservableCollection<Proceeder> Proceeders { get; } = new ObservableCollection<Proceeder>();

        private readonly Func<UpJob> _upJobCreator;
        private readonly Func<ResumeUploadJob> _resumeUploadJobCreator;

        public UpJobManager(Func<UpJob> upJobCreator, Func<ResumeUploadJob> resumeUploadJobCreator)
        {
            _upJobCreator = upJobCreator;
            _resumeUploadJobCreator = resumeUploadJobCreator;
        }

        /// <summary>
        /// Wrapping the array makes the saved JSON an object with a List property rather than a
        /// bare array.
        /// </summary>
        private class Ser
        {
            [JsonProperty]
            public UpJob[] List;
        }

        public string Save()
        {
            return JsonConvert.SerializeObject(new Ser { List = List.ToArray() });
        }

        public void Restore(string json)
        {
            foreach (var it in List)
            {
                it.Cancel();
            }
            List.Clear();
            // Null or blank input leaves the list empty once the old jobs are cancelled.
            if (string.IsNullOrWhiteSpace(json)) return;
            var restored = JsonConvert.DeserializeObject<Ser>(json, new JsonSerializerSettings
            {
                ContractResolver = new CustomContractResolver()
                    .WithObjectCreator(() => _upJobCreator())
                    .WithObjectCreator(() => _resumeUploadJobCreator())
            });
            var filtered = restored.List.Where(it => !it.Done);
            foreach (var it in filtered)
            {
                List.Add(it);
                var job = it.Job;
                if (job != null)
                {
                    // Links the job back to its UpJob as reporter, then refreshes that entry's
                    // display from the restored state.
                    job.Reporter = it;
                    job.Reporter.UpdateUI();
                }
            }
        }

        public void Prioritize(UpJob item)
        {
            var index = List.IndexOf(item);
            // Index 0 is already first and -1 means the item isn't listed; either way no move
            // happens, but other running jobs are still suspended.
            if (index >= 1) List.Move(index, 0);
            foreach (var it in List)
            {
                if (it != item && it.CurrentMode == StormUploadStatusControl.Mode.Running)
                {
                    it.Suspend();
                }
            }
        }

        public UpJob AllocateUpJob(bool prepend = false)
        {
            var newJob = _upJobCreator();
            if (prepend) List.Insert(0, newJob); else List.Add(newJob);
            return newJob;
        }

        public void ClearFinishedJobs()
        {
            // ToArray snapshots the finished jobs so removing them doesn't change the collection
            // while it is being enumerated.
            foreach (var it in List.Where(it => it.Done).ToArray())
            {
                List.Remove(it);
            }
        }
    }
}
