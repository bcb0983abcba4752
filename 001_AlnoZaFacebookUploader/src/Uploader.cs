/*
 * Uploads one file to Facebook at a time on a background thread, after a blocking login through a
 * desktop session. The constructor sets up the session with the video_upload permission and hooks
 * its login and logout callbacks. Login and Logout each block on a wait handle that the matching
 * callback sets. On a successful login the callback creates faceApi, and Login then reads the
 * upload limits. Upload checks the session and starts a thread running ThreadFunc, which uploads
 * the file as a video or a photo, records the result and link, and raises Complete. Cancel aborts
 * and joins that thread under the same lock(this) and raises Complete itself.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using System.IO;
using System.Text;

using AlnoZa.Utils;

using Facebook;
using Facebook.Session;
using Facebook.Schema;
using Facebook.Schema.Enums;
using Facebook.Rest;
using Facebook.Utility;

namespace AlnoZa.FacebookUploader
{
    /// <summary>
    /// 
    /// Вспомогательный класс для загрузки видео на Facebook.
    /// Реализует функционал по аутентификации, выгрузке файла и разлогинивании
    /// от аккаунта фейсбука.
    /// 
    /// </summary>

    public class Uploader : IDisposable
    {
        // Apps ids...
        private string devKey = "ENCRYPTED_APP_KEY_PLACEHOLDER";
        /// <summary>
        /// The constructor overwrites both key fields with ecdc.make output before the session sees
        /// them.
        /// </summary>
        private string secretKey = "ENCRYPTED_APP_SECRET_PLACEHOLDER";

        #region Fields...

        #region [public] Utils.WebRelatedTypes.UploadResult Result

        /// <summary>
        /// Upload resets this to UnknownError. ThreadFunc's outcome or Cancel then overwrites it,
        /// so reading it before Complete fires can return that interim value.
        /// </summary>
        private Utils.WebRelatedTypes.UploadResult result;
        public Utils.WebRelatedTypes.UploadResult Result
        {
            get { return result; }
        }

        #endregion

        #region [private] ILogWriter log

        private ILogWriter log = null;

        #endregion

        #region [private] PropsProvider provider

        private PropsProvider provider = null;
       
        #endregion
        
        #region [private] EventHandler<EventArgs> onComplete

        /// <summary>
        /// Backing delegate for Complete. It is changed only through the compare-exchange loops
        /// below and invoked from ThreadFunc or Cancel under lock(this).
        /// </summary>
        private EventHandler<EventArgs> onComplete;

        #endregion

        #region [private] Thread uploadThread

        /// <summary>
        /// Upload creates a new thread each time. Cancel, and Dispose when idle, set this to null,
        /// and IsInProgress treats null as idle.
        /// </summary>
        private Thread uploadThread = null;

        #endregion

        #region [private] DesktopSession session

        private DesktopSession faceSession = null;

        #endregion

        #region [private] proxy

        /// <summary>
        /// Non-null means logged in: the login callback assigns it only when a session secret came
        /// back, and the logout callback and Dispose clear it.
        /// </summary>
        private Api faceApi;

        #endregion

        #region [private] video_limits limits

        /// <summary>
        /// Filled by Login only when logged in. Its log line divides size by 1024 for Kb and length
        /// by 60 for minutes, so size is read as bytes and length as seconds.
        /// </summary>
        private video_limits limits;

        #endregion

        #region [private] ManualResetEvent completeWait

        private ManualResetEvent completeWait = new ManualResetEvent(false);

        #endregion

        #region [private] ManualResetEvent cancelledWait

        /// <summary>
        /// Set by ThreadFunc's abort handler and reset by Cancel just before it aborts the thread.
        /// </summary>
        private ManualResetEvent cancelledWait = new ManualResetEvent(false);

        #endregion

        #region [private] ManualResetEvent loginWait

        /// <summary>
        /// Login resets this and blocks on it, and faceSession_LoginCompleted sets it, which turns
        /// the asynchronous session login into a blocking call.
        /// </summary>
        private ManualResetEvent loginWait = new ManualResetEvent(false);

        #endregion

        #region [private] ManualResetEvent logoutWait

        /// <summary>
        /// Works like loginWait, but for Logout and faceSession_LogoutCompleted.
        /// </summary>
        private ManualResetEvent logoutWait = new ManualResetEvent(false);

        #endregion

        #region [private] FileInfo fileInfo

        /// <summary>
        /// Upload sets this and the fields below it before starting the thread. ThreadFunc reads
        /// them on the worker thread.
        /// </summary>
        private FileInfo fileInfo = null;
            
        #endregion

        #region [private] String title

        private String title;

        #endregion

        #region [private] String description

        private String desc;

        #endregion

        #region [private] int duration

        /// <summary>
        /// Compared directly against limits.length, so the caller passes it in the same unit.
        /// </summary>
        private int duration;

        #endregion

        #region [private] String videoLink

        private String videoLink;

        #endregion
        
        #region List<ExtendedPermissions> FacebookPermissions

        /// <summary>
        /// The constructor adds video_upload, and the list is handed to DesktopSession as the
        /// permissions it requests.
        /// </summary>
        private List<ExtendedPermissions> FacebookPermissions = new List<ExtendedPermissions>();

        #endregion
        
        #endregion

        #region Events...

        #region [public] event EventHandler<EventArgs> Complete

        public event EventHandler<EventArgs> Complete
        {
            add
            {
                EventHandler<EventArgs> prev;
                EventHandler<EventArgs> current = onComplete;
                do
                {
                    prev = current;
                    // Delegates are immutable, so a new combined delegate is built.
                    // CompareExchange stores it only if onComplete still equals prev. If another
                    // thread changed the field in between, current differs from prev and the loop
                    // retries with the newer value.
                    EventHandler<EventArgs> next = (EventHandler<EventArgs>)Delegate.Combine(prev, value);
                    current = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref onComplete, next, prev);
                } while (current != prev);
            }
            remove
            {
                EventHandler<EventArgs> prev;
                EventHandler<EventArgs> current = onComplete;
                do
                {
                    prev = current;
                    // Delegate.Remove returns null once the last handler is removed, which makes
                    // the null checks before each invocation skip the call.
                    EventHandler<EventArgs> next = (EventHandler<EventArgs>)Delegate.Remove(prev, value);
                    current = Interlocked.CompareExchange<EventHandler<EventArgs>>(ref onComplete, next, prev);
                } while (current != prev);
            }
        }

        #endregion

        #endregion
        
        #region [public] Uploader(PropsProvider propsProvider, ILogWriter log)

        public Uploader(PropsProvider propsProvider, ILogWriter log) 
        {
            this.log = log;
            this.provider = propsProvider;
            
            FacebookPermissions.Add(ExtendedPermissions.video_upload);

            // GetType() returns the runtime type, so a derived class would pass its own full name
            // as the second argument.
            devKey = ecdc.make(devKey, this.GetType().ToString(), false);
            secretKey = ecdc.make(secretKey, this.GetType().ToString(), false);

            faceSession = new DesktopSession(devKey, false, FacebookPermissions);
            faceSession.ApplicationSecret = secretKey;
            // These handlers release the waits in Login and Logout. Without them, both methods
            // would block forever.
            faceSession.LoginCompleted += new EventHandler<System.ComponentModel.AsyncCompletedEventArgs>(faceSession_LoginCompleted);            
            faceSession.LogoutCompleted += new EventHandler<System.ComponentModel.AsyncCompletedEventArgs>(faceSession_LogoutCompleted);
        }

        #endregion

        #region IDisposable Members

        #region [public] Dispose()

        public void Dispose()
        {
            Dispose(true);
        }

        #endregion

        #region [destructor] ~Uploader()

        /// <summary>
        /// Runs only if Dispose was never called. With disposing false it does nothing but suppress
        /// finalization.
        /// </summary>
        ~Uploader()
        {
            Dispose(false);
        }
        #endregion

        #region private void Dispose(bool disposing)

        /// <summary>
        /// When disposing, a running upload is cancelled first: the thread is aborted and joined,
        /// and Complete is raised. Only after that are the wait handles closed. Clearing faceApi
        /// makes IsLoggedIn and SessionExpired report a logged-out state.
        /// </summary>
        private void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                //--------------------
                if (IsInProgress)
                    Cancel();
                else
                    uploadThread = null;                
                //--------------------
                faceSession = null;
                faceApi = null;
                completeWait.Close();
                cancelledWait.Close();
                loginWait.Close();
                logoutWait.Close();
                //--------------------
                GC.Collect();                
            }
            GC.SuppressFinalize(this);
        }

        #endregion

        #endregion
       
        #region [private] void ThreadFunc()

        private void ThreadFunc()
        {
            log.Info("<= Uploader.ThreadFunc()");

            try
            {
                // A recognized video extension takes the video path with its limit check. Any
                // other extension is sent as a photo, with no limit check.
                if (GetVideoTypeByExt(fileInfo.FullName, out FileType filetype))
                {
                    // check size and duration
                    if(fileInfo.Length >= limits.size || duration >= limits.length)
                    {
                        this.result = Utils.WebRelatedTypes.UploadResult.FileSizeOrDurationLimitExceeded;
                        throw new FacebookException("Video file size or duration exceeds limits.");
                    }
                        
                    // Upload video
                    video v = faceApi.Video.Upload(this.title, this.desc, fileInfo);
                    // Stored for VideoLink and read by callers after Complete.
                    this.videoLink = v.link;
                }
                else
                { // try upload as photo
                    photo ph = faceApi.Photos.Upload(null, this.title, fileInfo);
                    this.videoLink = ph.link;
                }

                // Reached only when no exception was thrown, so Ok means the upload call returned.
                this.result = Utils.WebRelatedTypes.UploadResult.Ok;
            }
            
            catch (System.Net.WebException webEx)
            {
                // Logs the status, the inner exception and the response if present, for
                // network-level failures during the upload.
                this.result = Utils.WebRelatedTypes.UploadResult.FacebookWebException;
                StringBuilder sb = new StringBuilder("Exception in ThreadFunc:");
                sb.AppendFormat("\nStatus{0}\n{1}", webEx.Status, webEx.ToString());
                if (webEx.InnerException != null)
                    sb.AppendFormat("\nInner exception: {0}", webEx.InnerException.ToString());
                if (webEx.Response != null)
                    sb.AppendFormat("\nResponce: {0}", webEx.Response.ToString());
                log.Error(sb.ToString());
            }
            
            catch (ThreadAbortException)
            {
                // The runtime re-raises ThreadAbortException at the end of this catch block. The
                // lock block below is therefore skipped on abort, and Cancel raises Complete
                // instead.
                this.result = Utils.WebRelatedTypes.UploadResult.UploadCanceled;
                log.Info("ThreadFunc - Cancelled");
                
                // Уведомляем об отмене...
                cancelledWait.Set();
            }
            
            catch (FacebookException fbEx)
            {
                // The limit check sets its own result before it throws.
                if (this.result != Utils.WebRelatedTypes.UploadResult.FileSizeOrDurationLimitExceeded)
                    this.result = Utils.WebRelatedTypes.UploadResult.FacebookException;
                StringBuilder sb = new StringBuilder("FacebookException in ThreadFunc:");
                sb.AppendFormat("\nErrorType{0}, ErrorCode{1}\n{2}", fbEx.ErrorType, fbEx.ErrorCode, fbEx.ToString());
                if (fbEx.InnerException != null)
                    sb.AppendFormat("\nInner exception: {0}", fbEx.InnerException.ToString());
                if (fbEx.ErrorXml != null)
                    sb.AppendFormat("\nErrorXml: {0}", fbEx.ErrorXml);
                log.Error(sb.ToString());
            }
            
            catch (Exception ex)
            {
                // Any other failure ends here, for example a FileNotFoundException from
                // fileInfo.Length when the path does not exist.
                this.result = Utils.WebRelatedTypes.UploadResult.UnknownError;
                log.Error("Exception in ThreadFunc: " + ex.ToString());                               
            }            
            
            lock (this) // Do not interfere with Cancel operation
            {
                // Handlers run on the upload thread while this lock is held, so a handler that
                // calls Cancel on the same thread re-enters the lock.
                log.Info("Before Complete");
                if (onComplete != null)
                    onComplete(this, null);
            }

            log.Info("=> Uploader.ThreadFunc()");
        }
        #endregion

        #region [private] bool GetVideoTypeByExt(String filename, out FileType filetype)

        /// <summary>
        /// The extension is lower-cased with the invariant culture, and a null extension becomes
        /// empty. For example, "clip.MPEG" gives ".mpeg", which maps to MPEG1or2 and returns true,
        /// while "pic.jpg" falls to default and returns false.
        /// </summary>
        private bool GetVideoTypeByExt(String filename, out FileType filetype)
        {
            bool result = true; // positive result
            switch ((Path.GetExtension(filename) ?? String.Empty).ToLowerInvariant())
            {
                case(".avi"):
                    filetype = FileType.AVI;
                    break;
                case(".mp4"):
                    filetype = FileType.MP4;
                    break;
                case(".wmv"):
                    filetype = FileType.WMV;
                    break;
                case(".mov"):
                    filetype = FileType.MOV;
                    break;
                case(".flv"):
                    filetype = FileType.FLV;
                    break;
                case(".mpeg4"):
                    filetype = FileType.MPEG4;
                    break;
                case(".mpeg"):
                    filetype = FileType.MPEG1or2;
                    break;
                case(".qt"):
                    filetype = FileType.QT_or_MOV;
                    break;
                default:
                    // An out parameter must be assigned on every path. ThreadFunc acts only on the
                    // returned bool.
                    filetype = FileType.AVI;
                    result = false;
                    break;
            }
            return result;
        }

        #endregion

        #region [public] Logout()

        /// <summary>
        /// Does nothing when SessionExpired is true, which includes never having logged in.
        /// Otherwise it blocks until the logout callback clears faceApi.
        /// </summary>
        public void Logout()
        {
            log.Trace("<= Uploader.Logout");
            
            if (!SessionExpired)
            {                
                // Reset first so that a set left over from an earlier logout cannot release the
                // wait before this logout finishes.
                logoutWait.Reset();
                faceSession.Logout();
                logoutWait.WaitOne(); // Wait to logout complete
            }
            
            log.Trace("=> Uploader.Logout");
        }
        #endregion

        #region [public] Login()

        public void Login()
        {            
            log.Trace("<= Uploader.Login");
            
            // Reset before starting, for the same reason as in Logout. A stale set would let the
            // code below run before faceApi is assigned.
            loginWait.Reset();
            faceSession.Login();
            loginWait.WaitOne();

            // ThreadFunc checks against these limits, so Login must run before Upload. A login
            // that returned no session leaves faceApi null, and Upload then refuses.
            if (IsLoggedIn)
            {
                limits = faceApi.Video.GetUploadLimits();
                log.Info(String.Format("Size/duration limits: {0} Kb / {1} min", limits.size/1024, limits.length/60));
            }
            log.Trace("=> Uploader.Login");
        }
        #endregion

        #region [private] void faceSession_LoginCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)

        /// <summary>
        /// The wait is released whether or not a secret came back, so Login returns after a failed
        /// login too. In that case faceApi stays null.
        /// </summary>
        void faceSession_LoginCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {            
            if (!String.IsNullOrEmpty(faceSession.SessionSecret))
                faceApi = new Api(faceSession);

            loginWait.Set();
        }
        #endregion

        #region [public] Upload(String filename, String title, String description, int duration)

        /// <summary>
        /// Returns right after starting the thread. The outcome arrives through Complete, Result
        /// and VideoLink.
        /// </summary>
        public void Upload(String filename, String title, String description, int duration)
        {
            log.Trace("<= Uploader.Upload");            
            // The thread object is created before the session check. On the throw path it is never
            // started, so IsAlive is false and IsInProgress stays false.
            this.uploadThread = new Thread(new ThreadStart(this.ThreadFunc));
            this.title = title;
            this.desc = description;
            this.duration = duration;
            this.videoLink = null;
            this.result = Utils.WebRelatedTypes.UploadResult.UnknownError;

            if (SessionExpired)
            {
                log.Trace("=> Uploader.Upload : throw and exit");
                this.result = Utils.WebRelatedTypes.UploadResult.NotAuthenticated;
                // The caller sees the exception, and Result reads NotAuthenticated. No thread runs
                // and Complete is not raised.
                throw new MemberAccessException("Session expired");
            }

            // FileInfo does not touch the disk when constructed, so a bad path only fails later
            // inside ThreadFunc.
            fileInfo = new FileInfo(filename);

            log.Trace("Before uploadThread.Start()");
            uploadThread.Start();
            log.Trace("=> Uploader.Upload");
        }
        #endregion

        #region [public] Cancel()

        public void Cancel()
        {
            lock (this) // Do not interfere with ThreadFunc...
            {
                log.Trace("<= Uploader.Cancel");
                
                if (IsInProgress)
                {
                    // Reset before aborting, so cancelledWait, which the abort handler sets, tells
                    // of this cancel alone; Cancel itself waits for the thread below.
                    cancelledWait.Reset();
                    
                    // Abort raises ThreadAbortException inside ThreadFunc, which may be past its
                    // catch handler (waiting for this lock, say), so the wait is for the thread to end.
                    uploadThread.Abort();

                    
                    // Ждем завершения отмены...
                    uploadThread.Join();

                    // Set after Join so it overrides whatever the abort handler or an earlier
                    // handler wrote.
                    this.result = Utils.WebRelatedTypes.UploadResult.UploadCanceled;
                    this.videoLink = null;
                    uploadThread = null;

                    log.Info("Before OnComplete");
                    // The aborted ThreadFunc never reaches its own Complete call, so the event is
                    // raised here instead.
                    if (onComplete != null)
                        onComplete(this, null);
                }
                else
                    log.Trace("Not in progress, nothing to do");

                log.Trace("=> Uploader.Cancel");
            }
        }
        #endregion

        #region [public] IsLoggedIn

        public Boolean IsLoggedIn
        {
            get
            {
                return (faceApi == null) ? false : true;
            }
        }
        #endregion

        #region [public] SessionExpired

        /// <summary>
        /// Not logged in counts as expired. A logged-in session expires only when its
        /// SessionExpires flag is set and ExpiryTime is at or before the current local time. A
        /// session without an expiry never reports expired.
        /// </summary>
        public Boolean SessionExpired
        {
            get
            {
                const Boolean expired = true;
                const Boolean not_expired = false;

                if (!IsLoggedIn)
                    return expired;
                else
                {
                    if (faceSession.SessionExpires)
                    {                        
                        if (DateTime.Compare(faceSession.ExpiryTime, DateTime.Now) <= 0)
                            return expired;
                        else
                            return not_expired;
                    }
                    else
                        return not_expired;
                }
            }
        }
        #endregion

        #region [public] IsInProgress

        public Boolean IsInProgress
        {
            get
            {
                // An unstarted or finished thread has IsAlive false, so both count as not in
                // progress.
                return uploadThread != null && uploadThread.IsAlive;
            }
        }
        #endregion

        #region [public] String VideoLink

        /// <summary>
        /// Holds the video or the photo link from the last successful upload. Upload and Cancel
        /// reset it to null.
        /// </summary>
        public String VideoLink
        {
            get
            {
                return videoLink;
            }
        }
        #endregion

        #region [public] static String UserUploadsUrl

        /// <summary>
        /// Fixed page address returned by UserUploadsUrl. It does not depend on the logged-in
        /// session.
        /// </summary>
        private static String UserUploadsLink = "http://www.facebook.com/home.php?sk=myuploads";
        public static String UserUploadsUrl
        {
            get
            {
                return UserUploadsLink;
            }
        }
        #endregion

        #region [private] void faceSession_LogoutCompleted(object sender, AsyncCompletedEventArgs e)

        private void faceSession_LogoutCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            // Clearing faceApi before releasing the wait makes IsLoggedIn false by the time Logout
            // returns.
            faceApi = null;
            logoutWait.Set();
        }
        #endregion

        #region public override int GetHashCode()
        /// <summary>
        /// Delegates to object.GetHashCode, so the hash is per instance and not based on any field.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
        #endregion
    }
}
