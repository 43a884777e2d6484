/*
 * Holds the state of one sync between a remote path and a local file: the ids of its metadata and
 * sync requests, the remote Metadata, and callbacks for about-to-download, about-to-upload,
 * progress, success and failure, the last three each taking a long first. LatestTime reads and
 * writes the local file's timestamps.
 */
using Boxit2.Responses;
using System;
using System.IO;
using UnityEngine;

namespace Boxit2.Complex_Requests
{
    public class SyncMap
    {
        public long getMetadataRequestId;
        public long syncRequestId;
        public string remotePath;
        public string localPath;

        public Metadata remoteMetadata;

        public Action aboutToDownload;
        public Action aboutToUpload;

        public Action<long, Metadata, SyncResultEnum> success;
        public Action<long, float> progress;
        public Action<long, string> failure;
        public FileInfo localFile;

        public SyncMap()
        {
        }

        public DateTime LatestTime
        {
            get
            {
                if (this.localFile == null)
                {
                    // With no local file, a fixed 1900 date is returned, parsed by Convert using
                    // the current culture's date format.
                    return Convert.ToDateTime("01/01/1900");
                }
                // The later of creation and last-write time wins, so a file copied in with an old
                // write time still reports when it arrived.
                if (this.localFile.CreationTime > this.localFile.LastWriteTime)
                {
                    return this.localFile.CreationTime;
                }
                return this.localFile.LastWriteTime;
            }
            set
            {
                // The setter sets both timestamps to the same value, and does nothing when there
                // is no local file.
                if (this.localFile != null)
                {
                    this.localFile.CreationTime = value;
                    this.localFile.LastWriteTime = value;
                }
            }
        }

        
    }
}
