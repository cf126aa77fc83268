/*
 * Holds the caller-supplied asynchronous handlers for fetch, delete, rename, rename-completion and
 * placeholder-listing requests.
 */
using System;
using System.Threading.Tasks;

namespace LibSync
{
    public class CloudCallback
    {
        public Func<FetchDataArg, Task> FetchDataAsync;

        public Func<DeleteCompletionArg, Task> DeleteAsync;

        public Func<RenameArg, Task> RenameAsync;

        public Func<RenameCompletionArg, Task> RenameCompletionAsync;

        public Func<FetchPlaceholdersArg, Task<TransferPlaceholdersResult>> FetchPlaceholdersAsync;
    }
}
