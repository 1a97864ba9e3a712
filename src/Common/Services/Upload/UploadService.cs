/*
 * Starts Firebase Storage uploads under a per-user uploads folder and tracks them by a
 * caller-chosen id, so progress and the download URL can be looked up later. Each public
 * StartUpload builds a reference from the user's uid, a local timestamp and the lowercased
 * extension. It then stores a new job under the id, replacing any earlier job, and starts it
 * through the private StartUpload(id). IsJobRunning reports whether an entry exists. The
 * dictionary is a plain Dictionary with no locking.
 */
using Belnono.UI.Common.Services.Auth;
using Plugin.Firebase.Storage;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;

namespace Belnono.UI.Common.Services.Upload
{
    public sealed class UploadService : IUploadService
    {
        private readonly IAuthService _authService;

        private readonly IFirebaseStorage _firebaseStorage;

        /// <summary>
        /// Maps each id to its latest job. An entry lives from StartUpload until the returned
        /// observable terminates.
        /// </summary>
        private readonly IDictionary<string, UploadJob> _jobsDict;

        public UploadService(IAuthService authService, IFirebaseStorage firebaseStorage)
        {
            _authService = authService;
            _firebaseStorage = firebaseStorage;

            _jobsDict = new Dictionary<string, UploadJob>();
        }

        public IObservable<Unit> StartUpload(string id, string sourceFilePath)
        {
            // Path.GetExtension keeps the leading dot, so "photo.JPG" becomes ".JPG" and then
            // ".jpg". It returns an empty string when the path has no extension.
            var reference = GetUploadsChildReference(Path.GetExtension(sourceFilePath));
            _jobsDict[id] = UploadJob.FromFilePath(reference, sourceFilePath);

            return StartUpload(id);
        }

        private IStorageReference GetUploadsChildReference(string fileExtension)
        {
            // The timestamp has one-second resolution, so object names are distinct only down to
            // the second.
            return _firebaseStorage.GetRootReference()
                .GetChild($"uploads/{_authService.CurrentFirebaseUser.Uid}/{DateTime.Now:MM.dd.yyyy_HH:mm:ss}{fileExtension.ToLower()}");
        }

        private IObservable<Unit> StartUpload(string id)
        {
            // Finally removes this job's entry on completion, error or disposal; a later start with
            // the same id has put its own job there. After that, GetDownloadUrl and
            // GetProgressFractions throw.
            var job = _jobsDict[id];
            // job.Start() runs immediately, so the upload begins even if nobody subscribes. In
            // that case Finally never runs and the entry stays.
            return job.Start().Finally(() =>
            {
                _jobsDict.Remove(new KeyValuePair<string, UploadJob>(id, job));
            });
        }

        public IObservable<Unit> StartUpload(string id, byte[] bytes, string fileExtension)
        {
            var reference = GetUploadsChildReference(fileExtension);
            _jobsDict[id] = UploadJob.FromBytes(reference, bytes);

            return StartUpload(id);
        }

        public IObservable<Unit> StartUpload(string id, Stream stream, string fileExtension)
        {
            var reference = GetUploadsChildReference(fileExtension);
            _jobsDict[id] = UploadJob.FromStream(reference, stream);

            return StartUpload(id);
        }

        public IObservable<string> GetDownloadUrl(string id)
        {
            // Throws synchronously rather than returning a failing observable.
            if (!_jobsDict.ContainsKey(id))
                throw new UploadException($"There is no upload job with id {id}. Call StartUpload(id) before calling this method");
            return _jobsDict[id].GetDownloadUrl();
        }

        public IObservable<double> GetProgressFractions(string id)
        {
            if (!_jobsDict.ContainsKey(id))
                throw new UploadException($"There is no upload job with id {id}. Call StartUpload(id) before calling this method");
            return _jobsDict[id].ProgressFractions;
        }

        /// <summary>
        /// True from StartUpload until its returned observable terminates, even if it was never
        /// subscribed.
        /// </summary>
        public bool IsJobRunning(string id)
        {
            return _jobsDict.ContainsKey(id);
        }
    }
}
