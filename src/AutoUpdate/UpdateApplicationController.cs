/*
 * Downloads an update file asynchronously and reports the outcome through events rather than
 * return values. A caller builds the controller from a view whose Config supplies the source and
 * target, subscribes to the events, and then calls DownloadNewVersion. Progress and the single
 * completion or failure notice arrive later from WebClient callbacks. The view reference is the
 * only state shared between starting the download and its callbacks.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.IO;

using WelreRel.DotNetAgent.Logging;

namespace AutoUpdate
{
    public class UpdateApplicationController : IUpdateApplicationController
    {
        protected readonly IAutoUpdateView view;
        
        /// <summary>
        /// Returns null instead of throwing when the view or its Config is missing, so callers must
        /// check the result; the public constructor makes no such check.
        /// </summary>
        public static UpdateApplicationController CreateController(IAutoUpdateView view)
        {
            if (view != null && view.Config != null)
            {
                return new UpdateApplicationController(view);
            }
            else
                return null;
        }

       
        protected string installFolder = string.Empty;


        public UpdateApplicationController(IAutoUpdateView view)
        {
            this.view = view;
        }

        /// <summary>
        /// Returns without raising any event when the config lacks a source or file name. Otherwise
        /// it only starts the transfer, and success or failure is reported later by the completion
        /// handler, not here.
        /// </summary>
        public virtual void DownloadNewVersion()
        {
            if (!view.Config.IsValid())
                return;

            WebClient wc = null;
            // Anything thrown before the transfer starts, including a malformed address rejected
            // by the Uri constructor or a failing logger call, becomes a DownloadFailed event, and
            // the client is disposed on this path as well.
            try
            {
                AgentLogger.Instance.Log.DebugFormat(" [UpdateAgent] Downloading latest agent..");
                AgentLogger.Instance.Log.DebugFormat(" [UpdateAgent] {0}",view.Config.Uri);
                wc = new WebClient();
                // Attached before the start, as a download may end before the call returns.
                wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
                wc.DownloadFileCompleted += new AsyncCompletedEventHandler(wc_DownloadFileCompleted);
                // The file is written to Config.FileName; a relative name resolves against the
                // process's current directory.
                wc.DownloadFileAsync(new Uri(view.Config.Uri), view.Config.FileName);
            }
            catch (Exception e)
            {
                if (wc != null)
                    wc.Dispose();
                RaiseDownloadFailedEvent(new UpdateApplicationErrorEventArgs(e));
            }
        }


        public virtual int installNewVersion()
        {
            return 0; 
        }

        /// <summary>
        /// Called repeatedly during the transfer; a 42 percent update becomes the message "Download
        /// progress 42% ", with its trailing space.
        /// </summary>
        protected virtual void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Current downloaded file progress  
            RaiseDownloadProgressEvent(new UpdateApplicationEventArgs(String.Format("Download progress {0}% ", e.ProgressPercentage)));
        }

        /// <summary>
        /// A non-null e.Error means the transfer did not finish. Either way exactly one of
        /// DownloadFailed or DownloadSuccess is raised, after the web client is disposed.
        /// </summary>
        protected virtual void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            if (e.Error != null)
            {
               RaiseDownloadFailedEvent(new UpdateApplicationErrorEventArgs(e.Error));
            }
            else
            {
                    RaiseDownloadCompletedEvent(new UpdateApplicationEventArgs(String.Format("File {0} successfully downloaded from {1}", view.Config.FileName, view.Config.Uri)));
            }
        }

        #region Events

        /// <summary>
        /// For one download, DownloadSuccess and DownloadFailed are mutually exclusive. The update
        /// and rollback events are raised only through the protected raisers below, which derived
        /// classes can call.
        /// </summary>
        public event EventHandler<UpdateApplicationEventArgs> DownloadProgress;
        public event EventHandler<UpdateApplicationEventArgs> DownloadSuccess;
        public event EventHandler<UpdateApplicationErrorEventArgs> DownloadFailed;
        public event EventHandler<UpdateApplicationEventArgs> UpdateSuccess;
        public event EventHandler<UpdateApplicationErrorEventArgs> UpdateFailed;        
        public event EventHandler<UpdateApplicationEventArgs> RollbackSuccess;
        public event EventHandler<UpdateApplicationErrorEventArgs> RollbackFailed;
        
        /// <summary>
        /// Each raiser invokes its event only when a handler is attached, so raising with no
        /// subscribers does nothing. Handlers run synchronously on whichever thread calls the
        /// raiser.
        /// </summary>
        protected void RaiseDownloadProgressEvent(UpdateApplicationEventArgs e)
        {
            if (DownloadProgress != null)
                DownloadProgress(this, e);
        }

        protected void RaiseDownloadCompletedEvent(UpdateApplicationEventArgs e)
        {
            if (DownloadSuccess != null)
                DownloadSuccess(this, e);
        }

        protected void RaiseDownloadFailedEvent(UpdateApplicationErrorEventArgs e)
        {
            if (DownloadFailed != null)
                DownloadFailed(this, e);
        }

        protected void RaiseUpdateSuccessEvent(UpdateApplicationEventArgs e)
        {
            if (UpdateSuccess != null)
                UpdateSuccess(this, e);
        }

        protected void RaiseRollBackSuccessEvent(UpdateApplicationEventArgs e)
        {
            if (RollbackSuccess != null)
                RollbackSuccess(this, e);
        }

        protected void RaiseUpdateFailedEvent(UpdateApplicationErrorEventArgs e)
        {
            if (UpdateFailed != null)
                UpdateFailed(this, e);
        }

        protected void RaiseRollBackFailedEvent(UpdateApplicationErrorEventArgs e)
        {
            if (RollbackFailed != null)
                RollbackFailed(this, e);
        }
        #endregion
    }
}
