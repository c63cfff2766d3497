/*
 * Contract for a controller that downloads a new version and reports every stage through seven
 * events. These cover download progress, success and failure, then update and rollback success or
 * failure. The failure events carry error-specific argument types, and DownloadNewVersion starts
 * the process.
 */
using System;
namespace AutoUpdate
{
	public interface IUpdateApplicationController
	{
		event EventHandler<UpdateApplicationEventArgs> DownloadProgress;

		event EventHandler<UpdateApplicationEventArgs> DownloadSuccess;

		event EventHandler<UpdateApplicationErrorEventArgs> DownloadFailed;

		event EventHandler<UpdateApplicationEventArgs> UpdateSuccess;

		event EventHandler<UpdateApplicationErrorEventArgs> UpdateFailed;

		event EventHandler<UpdateApplicationEventArgs> RollbackSuccess;

		event EventHandler<UpdateApplicationErrorEventArgs> RollbackFailed;

		void DownloadNewVersion();
	}
}
