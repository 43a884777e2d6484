/*
 * Matches jpg photos to tour slides by comparing each photo's taken time with slide timestamps,
 * and attaches each photo to the nearest slide within a millisecond tolerance. The older path
 * numbers the photos and shifts all their times so the newest photo lines up with the newest
 * slide. It then searches forward through the slides for each photo and maps the ids back to
 * files. The newer paths sort photos by name and walk backward from the last one, scanning slides
 * backward from the newest until the distance stops shrinking. The multi-tour path removes matched
 * photos from a shared list so earlier tours cannot reuse them, and caches photo timestamps in a
 * static dictionary shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia
{
    public class JobwalkTourMatcher
    {
        /// <summary>
        /// Tolerance in milliseconds: 120000 ms is two minutes between a click and a photo.
        /// </summary>
        public const double MAXDELTA = 120000;
        /// <summary>
        /// Photo taken times keyed by FileX. Filled by getTimestamp, which is the only reader here,
        /// and not cleared anywhere in this class.
        /// </summary>
        private static Dictionary<FileX, DateTime> knownTimestamps = new Dictionary<FileX, DateTime>();
         

        /// <summary>
        /// Ids start at 1 and follow the order of the folder's children. Only an exact,
        /// case-sensitive "jpg" extension counts, but progress is reported for every child.
        /// </summary>
        public static void matchPhotosToTourOld(SlideContainer t, FileX photoFolder, Action<int> onProgress)
        {
            Dictionary<int, FileX> idToFileMapping = new Dictionary<int, FileX>();
            List<KeyValuePair<int, DateTime>> photos = new List<KeyValuePair<int, DateTime>>();
            int id = 1;
            var allPhotos = photoFolder.getChildren();
            for (int i = 0; i < allPhotos.Count; i++)
            {
                FileX photo = allPhotos[i];
                if (photo.extension.Equals("jpg"))
                {
                    //use the actual time the image was taken when it was placed on the
                    //camera sd card. This can be different if the internal camera clock is not set properly.
                    DateTime time = photo.getPhotoTakenTimeUtc();
                    photos.Add(new KeyValuePair<int, DateTime>(id, time));
                    idToFileMapping.Add(id, photo);
                    id++;
                }

                // Integer percentage of children visited so far. With 4 children it reports 0, 25,
                // 50 and 75, so 100 is never sent.
                onProgress(100 * i / allPhotos.Count);
            }

            // The shift must come first, because assignment compares the shifted times. Both the
            // pair list and the list returned by getSlides are sorted in place here.
            snycPhotoTimestampsByNewestClickTimestamp(ref photos, t.getSlides());
            Dictionary<Slide, List<int>> assigned =
                assignPhotosToClicksByTimestamp(photos, t.getSlides(), MAXDELTA);
            // Only slides that got at least one photo have their photo list replaced; all other
            // slides keep what they had.
            mapToFiles(assigned, idToFileMapping);
        }

        private static void mapToFiles(Dictionary<Slide, List<int>> assigned, Dictionary<int, FileX> idToFileMapping)
        {
            foreach (KeyValuePair<Slide, List<int>> location in assigned)
            {
                location.Key.setLocalPhotosForMarkerV3(convertList(location.Value, idToFileMapping));
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an id without a file. Ids
        /// produced in the same run are always present.
        /// </summary>
        private static List<LocalMarkerV3Photo> convertList(List<int> photoIds, Dictionary<int, FileX> idToFileMapping)
        {
            List<LocalMarkerV3Photo> files = new List<LocalMarkerV3Photo>();
            foreach (int i in photoIds)
            {
                files.Add(new LocalMarkerV3Photo(idToFileMapping[i]));
            }

            return files;
        }

        private static void printList(List<KeyValuePair<int, DateTime>> list)
        {
            foreach (KeyValuePair<int, DateTime> element in list)
            {
                DebugLog(element.Key + ": " + element.Value.ToUniversalTime());
            }
        }

        private static void printResult(Dictionary<int, List<int>> result)
        {
            foreach (KeyValuePair<int, List<int>> element in result)
            {
                // Builds one line per click id, with a trailing ", " after each photo id.
                string row = "clickID: " + element.Key + ", Photos: ";
                foreach (int i in element.Value)
                {
                    row += i + ", ";
                }

                DebugLog(row);
            }
        }

        //raise MAXDELTA if you dont trust the consumer cams internal clock. random walks will cause differences up to +/- 30 minutes
        public static void matchPhotosToTour(SlideContainer t, FileX photoFolder,
            Action<int> onProgress = null, bool syncTimestamps = true, double maxTimeDeltaBetweenClickAndPhotoInMs = MAXDELTA)
        {
            // Candidates are files ending in "jpg" and only slides that have no local photo yet,
            // so slides that already have photos are never touched.
            var allPhotos = photoFolder.getChildren().Where(f => f.isFile() && f.extension.Equals("jpg")).ToList();
            var waypointsWithoutPhotos = t.getSlides().Where(s => !s.hasOneOrMoreLocalPhotos()).ToList();

            //If we aint got any photos we cant match anything.
            if (waypointsWithoutPhotos.Count > 0 && allPhotos.Count > 0)
            {
                // Ordering by name treats the last name as the newest photo. This fits sequential
                // camera names, but string order puts "IMG_10" before "IMG_9".
                allPhotos.Sort(compareByName);
                waypointsWithoutPhotos.Sort(compareByDateTime);

                // The offset is the newest candidate slide time minus the last photo's taken time.
                // For example, a slide at 10:05:00 and a photo at 10:02:30 give +2:30, so a photo
                // taken at 10:01:00 is compared as 10:03:30.
                DateTime newestPhotoTimestamp = allPhotos[allPhotos.Count - 1].getPhotoTakenTimeUtc();
                var timestampDeltaBetweenWaypointAndPhotoSd = waypointsWithoutPhotos[waypointsWithoutPhotos.Count - 1]
                    .getTimeStampUtc().Subtract(newestPhotoTimestamp);

                // Records each slide once, however many photos it gets, so progress counts slides
                // rather than photos.
                List<Slide> hotspotsWithMatchingPhoto = new List<Slide>();

                //start with the last photo
                for (int i = allPhotos.Count - 1; i >= 0; i--)
                {
                    FileX currentPhotoSd = allPhotos[i];
                    var currentPhotoTime = currentPhotoSd.getPhotoTakenTimeUtc();
                    if (syncTimestamps)
                    {
                        currentPhotoTime = currentPhotoTime.Add(timestampDeltaBetweenWaypointAndPhotoSd);
                    }

                    //find closest waypoint timestamp on the conductor timeline
                    //start with last waypoint timestamp:
                    Slide bestHotspot = waypointsWithoutPhotos[waypointsWithoutPhotos.Count - 1];
                    // Each photo restarts its search from the newest slide; nothing is carried
                    // over from the previous photo.
                    var smallestDeltaBetweenPhotoAndClick = Math
                        .Abs(currentPhotoTime.Subtract(bestHotspot.getTimeStampUtc()).TotalMilliseconds);

                    // The scan moves to earlier slides while each one is strictly closer and stops
                    // at the first that is not. With slides at 10:00, 10:02 and 10:04 and a photo
                    // at 10:01:50, it picks 10:02 and breaks with j = 1. j stays 0 only if the
                    // earliest slide was reached. If that slide is still too far away, the loop
                    // ends, because the photos that remain come before this one.
                    int j = waypointsWithoutPhotos.Count - 1;
                    for (; j > 0; j--)
                    {
                        double delta = Math.Abs(currentPhotoTime.Subtract(waypointsWithoutPhotos[j - 1].getTimeStampUtc())
                            .TotalMilliseconds);
                        if (delta < smallestDeltaBetweenPhotoAndClick)
                        {
                            bestHotspot = waypointsWithoutPhotos[j - 1];
                            smallestDeltaBetweenPhotoAndClick = delta;
                        }
                        else
                        {
                            break;
                        }
                    }

                    //here we got the best matching hotspot and the smallest delta

                    if (smallestDeltaBetweenPhotoAndClick <= maxTimeDeltaBetweenClickAndPhotoInMs)
                    {
                        //found one ;-)
                        bestHotspot.markerV3.getLocal360Photos().Add(new LocalMarkerV3Photo(allPhotos[i]));
                        if (!hotspotsWithMatchingPhoto.Contains(bestHotspot))
                        {
                            hotspotsWithMatchingPhoto.Add(bestHotspot);
                            // Percentage of candidate slides matched so far: 3 of 4 slides gives
                            // 75.
                            onProgress?.Invoke(100 * hotspotsWithMatchingPhoto.Count / waypointsWithoutPhotos.Count);
                        }
                    }
                    else if (smallestDeltaBetweenPhotoAndClick > maxTimeDeltaBetweenClickAndPhotoInMs &&
                             j == 0)
                    {
                        //no more matches, end
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Tours are handled from the one whose last slide is latest back to the earliest, all
        /// sharing one photo list that shrinks as photos are matched.
        /// </summary>
        public static void matchPhotosToTour(List<SlideContainer> tours, FileX photoFolder,
            Action<int> onProgress = null, bool syncTimestamps = true, double maxTimeDeltaBetweenClickAndPhotoInMs = MAXDELTA)
        {
            var allPhotos = photoFolder.getChildren().Where(f => f.isFile() && f.extension.Equals("jpg")).ToList();

            //If we aint got any photos we cant match anything.
            if (tours.Count > 0 && allPhotos.Count > 0)
            {
                allPhotos.Sort(compareByName);
                // Tours without slides sort first, so they are processed last.
                tours.Sort(compareByLastWaypointTime);

                //start from last tour
                for (int tourIndex = tours.Count - 1; tourIndex >= 0; tourIndex--)
                {
                    SlideContainer currentTour = tours[tourIndex];
                    // processTour removes successfully matched photos from allPhotos, so earlier
                    // tours only see what is left.
                    processTour(photoFolder, onProgress, syncTimestamps, maxTimeDeltaBetweenClickAndPhotoInMs, allPhotos, currentTour);
                }
            }
        }

        /// <summary>
        /// Assigns photos to the tour's photo-less slides. A match is accepted only if every such
        /// slide gets at least one photo. Otherwise it retries with the last photo dropped, and if
        /// nothing works it restores the photo list.
        /// </summary>
        private static void processTour(FileX photoFolder, Action<int> onProgress, bool syncTimestamps,
            double maxTimeDeltaBetweenClickAndPhotoInMs, List<FileX> photos, SlideContainer tour)
        {
            var waypointsWithoutPhotos = tour.getSlides().Where(s => !s.hasOneOrMoreLocalPhotos()).ToList();
            // A tour whose slides all have photos returns here and leaves the shared list as it
            // was.
            if (waypointsWithoutPhotos.isNullOrEmpty()) return;

            waypointsWithoutPhotos.Sort(compareByDateTime);
            // Copy kept so the shared list can be restored if no full match is found.
            var photosBefore = new List<FileX>(photos);

            assignPhotos(photos, waypointsWithoutPhotos, onProgress, syncTimestamps, maxTimeDeltaBetweenClickAndPhotoInMs);

            // Valid means every candidate slide received at least one photo; partial matches are
            // rejected.
            bool correct = isValidMatch(waypointsWithoutPhotos);
            while (!correct)
            {
                foreach (Slide slide in waypointsWithoutPhotos)
                {
                    // Candidate slides are emptied before each retry so photos from the failed
                    // attempt do not carry over.
                    slide.setLocalPhotosForMarkerV3(new List<LocalMarkerV3Photo>());
                }
                //remove oldest photo and try again
                if (photos.Count > 1)
                {
                    // Dropping the last photo in name order makes the next attempt anchor its
                    // offset on the previous photo. For example, with a, b and c, a failure
                    // removes c and then aligns b with the newest slide. Retries stop once only
                    // one photo is left.
                    photos.Remove(photos[photos.Count - 1]);
                    assignPhotos(photos, waypointsWithoutPhotos, onProgress, syncTimestamps, maxTimeDeltaBetweenClickAndPhotoInMs);
                    correct = isValidMatch(waypointsWithoutPhotos);
                    if (!correct)
                    {
                        foreach (Slide slide in waypointsWithoutPhotos)
                        {
                            slide.setLocalPhotosForMarkerV3(new List<LocalMarkerV3Photo>());
                        }
                    }
                }
                else
                {
                    break;
                }
            }
            // When this branch is reached, the candidate slides have already been emptied. Only
            // the shared list needs restoring.
            if (!correct) //couldn't find suitable match
            {
                photos.Clear();
                photos.AddRange(photosBefore);
            }
            else
            {
                //remove successfully added photos from folder
                foreach (Slide slide in waypointsWithoutPhotos)
                {
                    if (slide.hasOneOrMoreLocalPhotos())
                    {
                        var addedPhoto = slide.markerV3.getLocal360Photos();
                        foreach (LocalMarkerV3Photo photo in addedPhoto)
                        {
                            // List.Remove uses FileX equality and leaves the list unchanged when
                            // no equal entry is found.
                            photos.Remove(photo.localPhotoFile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same backward nearest-slide search as the single-tour matcher, but it uses cached
        /// timestamps and attaches photos with addRelatedPhoto. It expects both lists to be
        /// non-empty and the hotspots sorted by ascending time, because it indexes Count - 1
        /// directly.
        /// </summary>
        private static void assignPhotos(List<FileX> photos, List<Slide> hotspots,
            Action<int> onProgress = null, bool syncTimestamps = true, double maxTimeDeltaBetweenClickAndPhotoInMs = MAXDELTA)
        {
            //assume newest photo is newest click:
            DateTime newestPhotoTimestamp = getTimestamp(photos[photos.Count - 1]);
            // The offset makes the last photo's time equal to the newest hotspot's time, and it is
            // added to every photo when syncing is on.
            TimeSpan lastHotspotWithoutPhotoDeltaToNewestPhotoTimestamp = hotspots[hotspots.Count - 1].getTimeStampUtc()
                .Subtract(newestPhotoTimestamp);

            //photos is sorted normally (ascending timestamp)
            List<Slide> hotspotsWithMatchingPhoto = new List<Slide>();

            //start with the last photo
            for (int i = photos.Count - 1; i >= 0; i--)
            {
                var currentPhotoDateTime = getTimestamp(photos[i]);

                if (syncTimestamps)
                {
                    currentPhotoDateTime = currentPhotoDateTime.Add(lastHotspotWithoutPhotoDeltaToNewestPhotoTimestamp);
                }

                //find closest waypoint timestamp on the conductor timeline
                //start with last waypoint timestamp:
                Slide bestMatchingHotspot = hotspots[hotspots.Count - 1];
                var smallestDeltaBetweenPhotoAndClick = Math
                    .Abs(currentPhotoDateTime.Subtract(bestMatchingHotspot.getTimeStampUtc()).TotalMilliseconds);

                // j is kept after the loop. When it is 0, the scan reached the earliest hotspot,
                // and a miss there ends the batch.
                int j = hotspots.Count - 1;
                for (; j > 0; j--)
                {
                    double delta = Math
                        .Abs(currentPhotoDateTime.Subtract(hotspots[j - 1].getTimeStampUtc()).TotalMilliseconds);
                    if (delta < smallestDeltaBetweenPhotoAndClick)
                    {
                        bestMatchingHotspot = hotspots[j - 1];
                        smallestDeltaBetweenPhotoAndClick = delta;
                    }
                    else
                    {
                        break;
                    }
                }

                //here we got the slide matching the most and the smallest delta

                if (smallestDeltaBetweenPhotoAndClick <= maxTimeDeltaBetweenClickAndPhotoInMs)
                {
                    bestMatchingHotspot.addRelatedPhoto(photos[i]);
                    if (!hotspotsWithMatchingPhoto.Contains(bestMatchingHotspot))
                    {
                        hotspotsWithMatchingPhoto.Add(bestMatchingHotspot);
                    }
                }
                else if (smallestDeltaBetweenPhotoAndClick > maxTimeDeltaBetweenClickAndPhotoInMs && j == 0)
                {
                    //no slide matches and photo is not being replaced so cancel this batch
                    break;
                }
            } // end of photo loop
        }

        /// <summary>
        /// Returns true only if no slide lacks local photos. An empty list therefore counts as
        /// valid.
        /// </summary>
        private static bool isValidMatch(List<Slide> hotspots)
        {
            int counter = 0;
            foreach (Slide slide in hotspots)
            {
                if (!slide.hasOneOrMoreLocalPhotos())
                {
                    counter++;
                }
            }
            return counter == 0;
        }

        /// <summary>
        /// Sorts both lists in place by ascending time. For each photo it starts at the first
        /// waypoint and moves forward while the next one is strictly closer. The result holds only
        /// waypoints that got at least one photo id.
        /// </summary>
        public static Dictionary<Slide, List<int>> assignPhotosToClicksByTimestamp(
            List<KeyValuePair<int, DateTime>> photos, List<Slide> waypoints, double maxTimeDeltaBetweenClickAndPhotoInMs = MAXDELTA)
        {
            printLists(photos, waypoints);
            Dictionary<Slide, List<int>> result = new Dictionary<Slide, List<int>>();
            if (photos.Count > 0 && waypoints.Count > 0)
            {
                //ascending
                photos.Sort(compareByDateTime);
                waypoints.Sort(compareByDateTime);

                // Sum of accepted distances. It is divided by the count for the log, and with no
                // assignments the double division 0/0 gives NaN.
                double delta = 0; //for statistics only
                int assignedPhotos = 0; //for statistics only
                //go through all photos
                foreach (KeyValuePair<int, DateTime> photo in photos)
                {
                    //get first waypoint
                    List<Slide>.Enumerator waypointManager = waypoints.GetEnumerator();
                    // The first MoveNext positions the enumerator on waypoint 0; the non-empty
                    // check above guarantees that it succeeds.
                    waypointManager.MoveNext();

                    Slide currentWaypoint = waypointManager.Current;
                    double smallestDelta = Math.Abs(photo.Value.Subtract(currentWaypoint.getTimeStampUtc()).TotalMilliseconds);

                    //check if there are further waypoints and then go through them
                    bool hasNextWaypoint = waypointManager.MoveNext();
                    // The comparison is strict, so on a tie the earlier waypoint wins. For
                    // example, a photo at 10:01 between waypoints at 10:00 and 10:02 stays with
                    // 10:00.
                    while (hasNextWaypoint &&
                           Math.Abs(photo.Value.Subtract(waypointManager.Current.getTimeStampUtc()).TotalMilliseconds) <
                           smallestDelta)
                    {
                        //found a waypoint that is closer in time
                        currentWaypoint = waypointManager.Current;
                        smallestDelta = Math.Abs(photo.Value.Subtract(waypointManager.Current.getTimeStampUtc())
                            .TotalMilliseconds);
                        hasNextWaypoint = waypointManager.MoveNext();
                    }

                    //only assign near waypoints
                    if (smallestDelta <= maxTimeDeltaBetweenClickAndPhotoInMs)
                    {
                        delta += smallestDelta;
                        assignedPhotos++;

                        //check if this is the first match with this waypoint
                        if (result.ContainsKey(currentWaypoint))
                        {
                            //add this photo to assigned photos of this waypoint
                            result[currentWaypoint].Add(photo.Key);
                        }
                        else
                        {
                            // Slides are used as dictionary keys, so a waypoint is grouped by
                            // Slide equality.
                            result.Add(currentWaypoint, new List<int>() { photo.Key });
                        }
                    }

                }
                DebugLog("Average difference: " + delta / assignedPhotos + ", assigned Photos: " +
                         assignedPhotos + ", assigned Clicks: " + result.Keys.Count);
            }
            return result;
        }

        //this method can heavily improve the results when photos are taken with different device
        public static void snycPhotoTimestampsByNewestClickTimestamp(ref List<KeyValuePair<int, DateTime>> photos,
            List<Slide> waypoints)
        {
            // ReSharper disable once JoinDeclarationAndInitializer
            if (waypoints.Count > 0 && photos.Count > 0)
            {
                //sort ascending
                photos.Sort(compareByDateTime);
                // Sorts the caller's waypoint list in place as well, so the newest waypoint is
                // last.
                waypoints.Sort(compareByDateTime);

                TimeSpan delta;

                //make newest photo timestamp equal to latest waypoint timestamp
                DateTime onsiteTime = waypoints[waypoints.Count - 1].getTimeStampUtc();
                // Newest waypoint minus newest photo. A waypoint at 12:00:00 and a photo at
                // 11:58:00 give +2 minutes, which is then added to every photo.
                delta = onsiteTime.Subtract(photos[photos.Count - 1].Value);


                //add this delta to all photo timestamps
                for (int i = 0; i < photos.Count; i++)
                {
                    // KeyValuePair cannot be changed in place, so each entry is replaced with a
                    // new pair that has the same id and the shifted time.
                    photos[i] = new KeyValuePair<int, DateTime>(photos[i].Key, photos[i].Value.Add(delta));
                }
            }
        }

        /// <summary>
        /// The first call for a FileX reads and stores its taken time. Later calls return the
        /// stored value, even if the file changes.
        /// </summary>
        public static DateTime getTimestamp(FileX photo)
        {
            if (knownTimestamps.Keys.Contains(photo))
            {
                return knownTimestamps[photo];
            }

            var time = photo.getPhotoTakenTimeUtc();
            knownTimestamps.Add(photo, time);

            return time;
        }

        /// <summary>
        /// Tours with no slides compare as smaller. Otherwise the last slide in each list is
        /// compared as it stands, without sorting.
        /// </summary>
        private static int compareByLastWaypointTime(SlideContainer a, SlideContainer b)
        {
            if (a.getSlides().Count == 0) return b.getSlides().Count == 0 ? 0 : -1;
            if (b.getSlides().Count == 0) return 1;

            Slide lastA = a.getSlides()[a.getSlides().Count - 1];
            Slide lastB = b.getSlides()[b.getSlides().Count - 1];

            return lastA.getTimeStampUtc().CompareTo(lastB.getTimeStampUtc());
        }

        private static int compareByName(FileX a, FileX b)
        {
            // Uses string.CompareTo, which is a culture-sensitive comparison rather than a numeric
            // one.
            return a.name.CompareTo(b.name);
        }

        private static int compareByDateTime(Slide a, Slide b)
        {
            return a.getTimeStampUtc().CompareTo(b.getTimeStampUtc());
        }

        private static int compareByDateTime(KeyValuePair<int, DateTime> a, KeyValuePair<int, DateTime> b)
        {
            return a.Value.CompareTo(b.Value);
        }

        private static void printLists(List<KeyValuePair<int, DateTime>> photos, List<Slide> waypoints)
        {
            DebugLog("photos:");
            foreach (KeyValuePair<int, DateTime> photo in photos)
            {
                DebugLog(photo.Key + ": " + photo.Value);
            }

            DebugLog("waypoints:");
            foreach (Slide waypoint in waypoints)
            {
                DebugLog(waypoint.sId + ": " + waypoint.getTimeStampUtc());
            }
        }

        private static void DebugLog(string log)
        {
            if (MainThread.isMainThread)
            {
            }
        }
    }
}
