/*
 * Cuts a 2:1 panorama image, held as rows of bytes with three bytes per pixel, into a pyramid of
 * JPEG tiles with one SlicePack per level. Level n is an n by n/2 grid, and levels halve from the
 * finest one down to 1. The managed path loads the image, rescales it to a power-of-two size, then
 * crops and saves the tiles of each level, reusing any tile file already on disk. When IoC
 * supplies a native slicer, that slicer writes the tiles, and this code only rebuilds the
 * SlicePack lists from the expected file names; if the slicer is missing or returns null, the
 * managed path runs instead. Tiles and packs arrive through asynchronous callbacks, so lists are
 * padded with nulls to their final size, and a result is reported once no slot is null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

public class SphereSlicingUtils
{
    /// <summary>
    /// Upper bound for a tile edge in pixels: larger crops are downscaled to it, and the finest
    /// level is the rescaled width divided by it, e.g. 8192 / 2048 gives level 4.
    /// </summary>
    public static int maxSliceSize = 2048;
    /// <summary>
    /// Passed as both sizes to resizeImage when making thumbnails.
    /// </summary>
    public static int SphereThumbnailSize = 512;
    public static int maxTextureGPUSize = 4096;

    /// <summary>
    /// Obsolete without the error flag, so callers still compile with a warning. An existing
    /// "&lt;name&gt;_thumbnail.jpg" in outputDir is returned without re-encoding. Otherwise the
    /// image is loaded, resized and saved, and the callback gets null when the source is missing or
    /// the saved file does not exist afterwards.
    /// </summary>
    [Obsolete]
    public static void createThumbnail(FileX image, FileX outputDir, UnityAction<FileX> callback)
    {
        if (!image.exists)
        {
            Debug.LogError("Create Thumbnail: image empty!");
            callback?.Invoke(null);
            return;
        }
        // create thumbnail.jpg
        FileX fileToWrite = new FileX(outputDir, image.GetFileNameWithoutExtension() + "_thumbnail.jpg");
        if (!fileToWrite.exists)
        {
            JpgHelper.loadImageFile(image,
                imageRAW =>
                {
                    byte[][] resizeImgByte = JpgHelper.resizeImage(imageRAW, SphereThumbnailSize, SphereThumbnailSize);
                    JpgHelper.saveImageFileAsync(fileToWrite, resizeImgByte,
                        (savedFile) =>
                        {
                            if (savedFile.exists)
                            {
                                callback?.Invoke(savedFile);
                            }
                            else
                            {
                                callback?.Invoke(null);
                            }
                        });
                });
        }
        else
        {
            callback?.Invoke(fileToWrite);
        }
    }

    /// <summary>
    /// Resizes on the calling thread and only hands the save to MainThread.InvokeAsync; there is no
    /// callback, so callers cannot learn when or whether the file was written.
    /// </summary>
    private static void createThumbnailIfNeeded(FileX image, byte[][] imageRAW, FileX fileToWrite)
    {
        byte[][] resizeImgByte = JpgHelper.resizeImage(imageRAW, SphereThumbnailSize, SphereThumbnailSize);
        MainThread.InvokeAsync(() =>
        {
            JpgHelper.saveImageFileAsync(fileToWrite, resizeImgByte);
        });
    }
    /// <summary>
    /// Crops tile (x, y) of one level and saves it. Only in the save callback is the result stored
    /// at its row-major slot, so slots fill in save-completion order rather than loop order.
    /// OnSliceImgDone then decides whether the pack is complete.
    /// </summary>
    private static void GetScaledSliceSize(List<FileX> localSources, int peacesX, byte[][] resizedImageByte, FileX srcImage, FileX outputDir, int scaledSliceSize, int y, int x, string fileToWrite, UnityAction<FileX> OnSliceImgDone)
    {
        byte[][] resizedSliceImageByte = resizeScaleSlice(resizedImageByte, scaledSliceSize, y, x);
        // write an image for every slices
        JpgHelper.saveImageFileAsync(new FileX(path: fileToWrite), resizedSliceImageByte,
        savedImg =>
        {
            int sliceIdx = getLocalSliceIdx(x, y, peacesX);
            // Grid of peacesX columns by peacesX/2 rows, e.g. 4 gives 8 slots.
            int slicesSum = (peacesX / 2) * peacesX; // sum
            insertAtIndex(localSources, slicesSum, sliceIdx, savedImg);
            OnSliceImgDone.Invoke(savedImg);
        });
    }

    /// <summary>
    /// Takes the square at pixel offset (scaledSliceSize*x, scaledSliceSize*y). At level 2 of an
    /// 8192-wide image each crop is 4096 and is shrunk to 2048; at level 4 crops are already 2048
    /// and kept as they are.
    /// </summary>
    private static byte[][] resizeScaleSlice(byte[][] resizedImageByte, int scaledSliceSize, int y, int x)
    {
        byte[][] resizedSliceImageByte =
            JpgHelper.getImageArea(resizedImageByte, scaledSliceSize * x, scaledSliceSize * y, scaledSliceSize, scaledSliceSize);

        if (scaledSliceSize > maxSliceSize)
        {
            resizedSliceImageByte = JpgHelper.resizeImage(resizedSliceImageByte, maxSliceSize, maxSliceSize);
        }

        return resizedSliceImageByte;
    }

    /// <summary>
    /// The level-1 tile is the whole rescaled 2:1 image squeezed into a maxSliceSize square.
    /// </summary>
    private static void SlicePeaces1x1(byte[][] resizedImageByte, FileX srcImage, FileX outputDir, string fileToWrite, UnityAction<FileX> OnSliceSaved)
    {
        byte[][] resizedSliceImageByte = JpgHelper.resizeImage(resizedImageByte, maxSliceSize, maxSliceSize);
        FileX savePath = new FileX(path: fileToWrite);
        JpgHelper.saveImageFileAsync(savePath, resizedSliceImageByte, OnSliceSaved);
    }

    /// <summary>
    /// Builds one level's pack: level 1 gives a single tile, and any other level gives a peacesX by
    /// peacesX/2 grid. Existing tile files are reused, so a rerun with the same output folder only
    /// encodes the tiles that are missing.
    /// </summary>
    internal static void getSlicesPackWithoutUpload(int peacesX, byte[][] resizedImageByte, FileX srcImage, FileX outputDir, UnityAction<SlicePack> OnSlicesPackDone, Action<Exception> callbackErr)
    {
        if (!outputDir.exists)
        {
            outputDir.createDir();
        }

        // dimY is half of dimX because the image was rescaled to a 2:1 shape; for level 1 the
        // integer division would give 0, hence the special case.
        SlicePack slicesPack = new SlicePack
        {
            dimX = peacesX,
            dimY = peacesX == 1 ? 1 : peacesX / 2,
            sources = new List<string>(),
            localSources = new List<FileX>(),
        };

        if (peacesX == 1)
        {
            // The level-1 name ends in "_1_1-1.jpg", the same name getNativeSlicingTasksIfNeeded
            // expects, so both paths find each other's files.
            FileX sliceToWrite = new FileX(Path.Combine(outputDir.getFullPath(), srcImage.GetFileNameWithoutExtension()) + "_1_1-1.jpg");
            if (!sliceToWrite.exists)
            {
                SlicePeaces1x1(resizedImageByte,
                    srcImage, outputDir, sliceToWrite.getFullPath(),
                    (sliceSaved) =>
                    {
                        // Adds the path computed here, not the FileX handed to the callback.
                        slicesPack.localSources.Add(sliceToWrite);


                        OnSlicesPackDone.Invoke(slicesPack);
                    });
            }
            else
            {
                slicesPack.localSources.Add(sliceToWrite);

                OnSlicesPackDone.Invoke(slicesPack);
            }
        }
        else
        {
            // Tile edge is the rescaled width in pixels (row bytes / 3) divided by the column
            // count, e.g. rows of 24576 bytes at level 4 give 8192 / 4 = 2048.
            int scaledSliceSize = (resizedImageByte[0].Length / 3) / (peacesX);
            getSlicesPackMultiDim(peacesX, resizedImageByte, srcImage, outputDir, OnSlicesPackDone, slicesPack, scaledSliceSize);
        }
    }

    /// <summary>
    /// Loops over rows i and columns j, naming each tile
    /// "&lt;name&gt;_&lt;peacesX&gt;_&lt;j&gt;-&lt;i&gt;.jpg". insertAtIndex pads the list to
    /// slicesSum on the first insert, so Count matches right away, and the Contains(null) test is
    /// what holds back completion. The pack is reported when the last slot is filled, whether by an
    /// async save or by an existing file. If every file already exists, the pack is reported
    /// synchronously inside this loop.
    /// </summary>
    private static void getSlicesPackMultiDim(int peacesX, byte[][] resizedImageByte, FileX srcImage, FileX outputDir, UnityAction<SlicePack> OnSlicesPackDone, SlicePack slicesPack, int scaledSliceSize)
    {
        int slicesSum = (peacesX / 2) * peacesX; // sum
        for (int i = 0; i < peacesX / 2; i++)
        {
            for (int j = 0; j < peacesX; j++)
            {
                FileX fileToWrite = new FileX(Path.Combine(outputDir.getFullPath(), srcImage.GetFileNameWithoutExtension()) +
                                              "_" + peacesX + "_" + j + "-" + i + ".jpg");
                // check if fileToWrite exists and dont write it again

                if (!fileToWrite.exists)
                {
                    GetScaledSliceSize(slicesPack.localSources, peacesX, resizedImageByte, srcImage, outputDir,
                        scaledSliceSize, i, j, fileToWrite.getFullPath(),
                        slicedImg =>
                        {
                            if (slicesPack.localSources.Count == slicesSum && !slicesPack.localSources.Contains(null))
                            {
                                OnSlicesPackDone.Invoke(slicesPack);
                            }
                        });
                }
                else
                {
                    // Existing tiles skip encoding but still go to their row-major slot, so the
                    // list order matches the grid.
                    int sliceIdx = getLocalSliceIdx(j, i, peacesX);
                    insertAtIndex(slicesPack.localSources, slicesSum, sliceIdx, fileToWrite);

                    if (slicesPack.localSources.Count == slicesSum && !slicesPack.localSources.Contains(null))
                    {
                        OnSlicesPackDone.Invoke(slicesPack);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Row-major index, e.g. column 3, row 1 in a 4-wide grid is 7.
    /// </summary>
    private static int getLocalSliceIdx(int posX, int posY, int peacesX)
    {
        int sliceIdx = posY * peacesX + posX; // 2x2=3
        return sliceIdx;
    }

    /// <summary>
    /// Pads with nulls up to localSourcesCount so slots can be filled out of order. targetIndex
    /// must be below that count, or the list indexer throws. An occupied slot is overwritten after
    /// a warning.
    /// </summary>
    public static void insertAtIndex(List<FileX> imgList, int localSourcesCount, int targetIndex, FileX img)
    {
        while (imgList.Count < localSourcesCount)
        {
            imgList.Add(null);
        }

        if (imgList[targetIndex] != null)
        {
            Debug.LogWarning("replacing existing sources[" + targetIndex + "] = " + imgList[targetIndex] + " with uploadUrl = " + img);
        }
        imgList[targetIndex] = img;
    }

    /// <summary>
    /// Rounds log2 to the nearest integer, so the result can be below the input: 6000 gives 8192,
    /// while 5000 gives 4096.
    /// </summary>
    public static double getNextPowerOfTwo(double aSize)
    {
        return Math.Pow(2, Math.Round(Math.Log(aSize) / Math.Log(2)));
    }

    /// <summary>
    /// The error flag makes any call a compile error. This version runs every level through
    /// getSlicesPackWithoutUpload directly from the load callback and shows progress for each
    /// level.
    /// </summary>
    [Obsolete("use getSlicingTasksIfNeeded instead", true)]
    internal static void sliceImageWithoutUpload(OriginalImage originalImgSettings, FileX imagePath, FileX outputDir, UnityAction<List<SlicePack>> onSliceImgDone, Action<Exception> callbackErr = null)
    {
        if (!outputDir.exists)
        {
            outputDir.createDir();
        }

        List<SlicePack> slicePacks = new List<SlicePack>();

        if (originalImgSettings == null)
        {
            originalImgSettings = new OriginalImage();
        }

        JpgHelper.loadImageFile(imagePath,
            originalImage =>
            {
                byte[][] resizedPotImage;
                int maxSlicingLvl;
                calcRescaledPotImage(originalImage, out resizedPotImage, out maxSlicingLvl);

                originalImgSettings.width = originalImage.Length;
                originalImgSettings.height = originalImage[0].Length / 3;
                originalImgSettings.maxDimX = maxSlicingLvl;
                originalImgSettings.maxDimY = maxSlicingLvl == 1 ? 1 : maxSlicingLvl / 2;

                int totalNrOfSlicePacks = originalImgSettings.maxDimX * originalImgSettings.maxDimY;

                // inserted to calculate how many slicePacks might be generated in total  
                int totalNrOfSlicePacks2 = 0;
                // Counts levels by halving, e.g. a maximum of 4 gives 4, 2 and 1, so 3 packs.
                for (int slicingLvl = maxSlicingLvl; slicingLvl >= 1; slicingLvl /= 2)
                {
                    totalNrOfSlicePacks2++;
                }

                for (int slicingLvl = maxSlicingLvl; slicingLvl >= 1; slicingLvl /= 2)
                {
                    // shorthand for inner blocks
                    UnityAction<SlicePack> slicePackCallback = slice =>
                    {
                        if (!slicePacks.Contains(slice))
                        {
                            // With 3 levels, dimX 4 maps to slot 0, 2 to slot 1 and 1 to slot 2
                            // (1/2 is 0), so the finest level comes first.
                            int arrayPos = (totalNrOfSlicePacks2 - 1) - (slice.dimX / 2);
                            insertAtIndex(slicePacks, totalNrOfSlicePacks2, arrayPos, slice);
                        }

                        if (slicePacks.Count == totalNrOfSlicePacks2 && !slicePacks.Contains(null))
                        {
                            onSliceImgDone?.Invoke(slicePacks);
                        }
                    };

                    // Each level has its own progress entry, set to 0 before slicing and to 100
                    // when its pack arrives.
                    string progressName = "Img slicingLvl " + slicingLvl;
                    ProgressScreen.showProgress(progressName, 0, false);

                    getSlicesPackWithoutUpload(slicingLvl,
                        resizedPotImage, imagePath, outputDir,
                        (slice) =>
                        {
                            ProgressScreen.showProgress(progressName, 100, false);
                            slicePackCallback(slice);
                        },
                        callbackErr);
                }
            });
    }

    #region parallelized version of sliceImageWithoutUpload => new used native impl is faster

    /// <summary>
    /// raw -> jpgs
    /// </summary>
    public static void getNativeSlicingTasksIfNeeded(OriginalImage originalImgSettings, FileX imagePath, FileX outputDir, UnityAction<List<SlicePack>> onSliceImgDone, Action<Exception> callbackErr)
    {
        // Native slicing runs inside a task started on a TaskQueueV3 scheduler, so onSliceImgDone,
        // and the managed fallback started there, are invoked from within that task. Without a
        // native slicer the managed path runs directly on the caller's thread.
        SliceInterfaceNative nativeSlice = IoC.inject<SliceInterfaceNative>(null, true);
        if (nativeSlice != null)
        {
            // run native JPEG logic from other thread than main-thread
            Task.Factory.StartNew(() =>
            {
                if (!outputDir.exists)
                {
                    outputDir.createDir();
                }

                List<SlicePack> slicePacks = new List<SlicePack>();

                if (originalImgSettings == null)
                {
                    originalImgSettings = new OriginalImage();
                }

                // create slices from JPG
                int[] nativeSliceRes = nativeSlice.sliceJpg(imagePath, outputDir, imagePath.GetFileNameWithoutExtension(), 90);

                // A null result hands the whole job to getSlicingTasksIfNeeded with the same
                // arguments. Otherwise the returned width, height and finest level fill
                // originalImgSettings.
                if (nativeSliceRes != null)
                {
                    // restore global orig image settings
                    originalImgSettings.width = nativeSliceRes[0];
                    originalImgSettings.height = nativeSliceRes[1];
                    originalImgSettings.maxDimX = nativeSliceRes[2];
                    originalImgSettings.maxDimY = nativeSliceRes[2] == 1 ? 1 : nativeSliceRes[2] / 2;

                    int maxSlicingLvl = nativeSliceRes[2];

                    // Rebuilds the packs from expected file names without reading the files,
                    // finest level first, matching the slot order of the managed path. A missing
                    // file is logged, but its FileX is still added, so the pack keeps its full
                    // grid size.
                    for (int slicingLvl = maxSlicingLvl; slicingLvl >= 1;)
                    {
                        if (slicingLvl == 1)
                        {
                            SlicePack slicePack = new SlicePack();
                            slicePack.dimX = 1;
                            slicePack.dimY = 1;
                            slicePack.localSources = new List<FileX>();
                            FileX sliceToAdd = new FileX(Path.Combine(outputDir.getFullPath(), imagePath.GetFileNameWithoutExtension()) + "_1_1-1.jpg", true);
                            if (!sliceToAdd.isNotNullAndExists())
                            {
                                Log.e("slice=" + sliceToAdd + "doesn't exist!!");
                            }
                            slicePack.localSources.Add(sliceToAdd);
                            slicePacks.Add(slicePack);
                            // Level 1 needs its own file name and a dimY of 1; setting 0 ends the
                            // loop because the condition requires at least 1.
                            slicingLvl = 0; // break the loop
                        }
                        else
                        {
                            SlicePack slicePack = new SlicePack();
                            slicePack.dimX = slicingLvl;
                            // Example: level 4 yields 8 files named "<name>_4_0-0.jpg" through
                            // "<name>_4_3-1.jpg", in the same row-major order as getLocalSliceIdx.
                            slicePack.dimY = slicingLvl / 2;
                            slicePack.localSources = new List<FileX>();

                            for (int i = 0; i < slicePack.dimY; i++)
                            {
                                for (int j = 0; j < slicePack.dimX; j++)
                                {
                                    // target format is dimX_dimX-x_dimX-y.jpg
                                    FileX sliceToAdd = new FileX(
                                        Path.Combine(outputDir.getFullPath(), imagePath.GetFileNameWithoutExtension()) +
                                        "_" + slicePack.dimX + "_" + j + "-" + i + ".jpg", true);
                                    if (!sliceToAdd.isNotNullAndExists())
                                    {
                                        Log.e("slice=" + sliceToAdd + "doesn't exist!!");
                                    }
                                    slicePack.localSources.Add(sliceToAdd);

                                }
                            }
                            slicePacks.Add(slicePack);
                            slicingLvl /= 2;
                        }
                    }

                    if (!slicePacks.Contains(null) && onSliceImgDone != null)
                    {
                        onSliceImgDone.Invoke(slicePacks);
                    }
                    else
                    {
                        onSliceImgDone?.Invoke(null);
                    }
                }
                else
                {
                    // fallback to managed impl
                    getSlicingTasksIfNeeded(originalImgSettings, imagePath, outputDir, onSliceImgDone, callbackErr);
                }

                return true;
            }, new CancellationTokenSource().Token, TaskCreationOptions.None, TaskQueueV3<bool>.newDefaultScheduler(1));
        }
        else
        {
            // fallback to managed impl
            getSlicingTasksIfNeeded(originalImgSettings, imagePath, outputDir, onSliceImgDone, callbackErr);
        }
    }

    /// <summary>
    /// Loads the image once and rescales it. It then queues one task per level on a TaskQueueV3,
    /// plus a final task that runs after all of them. onSliceImgDone is called only when every
    /// level slot is filled, so an incomplete result produces no call; task errors go to
    /// callbackErr.
    /// </summary>
    [Obsolete("use getNativeSlicingTasksIfNeeded() instead")]
    public static void getSlicingTasksIfNeeded(OriginalImage originalImgSettings, FileX imagePath, FileX outputDir,
        UnityAction<List<SlicePack>> onSliceImgDone, Action<Exception> callbackErr)
    {
        var processingQueue = new TaskQueueV3<bool>(TaskQueueV3<bool>.newDefaultScheduler(1
            ));

        if (!outputDir.exists)
        {
            outputDir.createDir();
        }

        List<SlicePack> slicePacks = new List<SlicePack>();

        if (originalImgSettings == null)
        {
            originalImgSettings = new OriginalImage();
        }

        JpgHelper.loadImageFile(imagePath,
            originalImage =>
            {
                byte[][] resizedPotImage;
                int maxSlicingLvl;
                calcRescaledPotImage(originalImage, out resizedPotImage, out maxSlicingLvl);

                // Width is row bytes / 3 and height is the row count, both taken before rescaling.
                originalImgSettings.width = originalImage[0].Length / 3;
                originalImgSettings.height = originalImage.Length;
                originalImgSettings.maxDimX = maxSlicingLvl;
                originalImgSettings.maxDimY = maxSlicingLvl == 1 ? 1 : maxSlicingLvl / 2;

                int totalNrOfSlicePacks = originalImgSettings.maxDimX * originalImgSettings.maxDimY;

                // inserted to calculate how many slicePacks might be generated in total  
                int totalNrOfSlicePacks2 = 0;
                for (int slicingLvl = maxSlicingLvl; slicingLvl >= 1; slicingLvl /= 2)
                {
                    totalNrOfSlicePacks2++;
                }

                List<Task<bool>> sliceTasks = new List<Task<bool>>();
                // Tasks are queued from finest to coarsest level, and each writes its pack into
                // the shared slicePacks list.
                for (int slicingLvl = maxSlicingLvl; slicingLvl >= 1; slicingLvl /= 2)
                {
                    Task<bool> slicingTask = processingQueue.addTask(
                        newSlicingTask(slicePacks, slicingLvl, resizedPotImage, imagePath, outputDir, totalNrOfSlicePacks2, callbackErr)
                    );

                    sliceTasks.Add(slicingTask);
                }

                processingQueue.addTaskWhenAllTasksDone(sliceTasks, () =>
                {
                    if (slicePacks.Count == totalNrOfSlicePacks2 && !slicePacks.Contains(null) &&
                        onSliceImgDone != null)
                    {
                        onSliceImgDone.Invoke(slicePacks);
                    }

                    return true;
                }, (e) => { callbackErr?.InvokeIfNotNull(e); });
            });
    }

    /// <summary>
    /// Wraps one level as a blocking function. It starts getSlicesPackWithoutUpload, then polls
    /// every 10 ms until the pack callback has run, so the queue counts the level as done only
    /// after the pack is stored.
    /// </summary>
    private static Func<bool> newSlicingTask(List<SlicePack> slicePacks, int slicingLvl, byte[][] resizedPotImage, FileX imagePath, FileX outputDir, int totalNrOfSlicePacks, Action<Exception> callbackErr
    )
    {
        return () =>
        {
            bool isSlicingDone = false;

            getSlicesPackWithoutUpload(
                slicingLvl,
                resizedPotImage, imagePath, outputDir,
                (slice) =>
                {
                    if (!slicePacks.Contains(slice))
                    {
                        // Slot from log2 of dimX: with 4 levels, 8 goes to slot 0, 4 to 1, 2 to 2
                        // and 1 to 3, finest first.
                        int arrayPos = (totalNrOfSlicePacks - 1) - (int)Math.Round(Math.Log(slice.dimX, 2));
                        insertAtIndex(slicePacks, totalNrOfSlicePacks, arrayPos, slice);
                    }

                    isSlicingDone = true;
                },
                callbackErr);

            while (!isSlicingDone)
            {
                Thread.Sleep(10);
            }

            return true;
        };
    }

    /// <summary>
    /// Writes the pack's grid size into originalImgSettings, then walks the pack row by row,
    /// collecting each row's tile paths from getSliceHashedFileName. At the last column it starts a
    /// horizontal join into "temp_&lt;j&gt;_.jpg" in parentFolder, and onCreated receives each
    /// joined file.
    /// </summary>
    internal static void createOriginalImageFromSlices2x1(OriginalImage originalImgSettings, SlicePack slicePack, FileX parentFolder, Action<FileX> onCreated)
    {
        if (originalImgSettings == null)
        {
            originalImgSettings = new OriginalImage();
        }

        int chunkX = slicePack.dimX;
        int chunkY = slicePack.dimY;
        originalImgSettings.maxDimX = chunkX;
        originalImgSettings.maxDimY = chunkY;

        for (int i = 0; i < chunkY; i++)
        {
            List<FileX> slicePathsForX = new List<FileX>();

            for (int j = 0; j < chunkX; j++)
            {
                int localIdx = getLocalSliceIdx(j, i, chunkX);
                slicePathsForX.Insert(localIdx, slicePack.getSliceHashedFileName(localIdx, parentFolder));

                // combine slices horizontally
                if (j == chunkX - 1)
                {
                    FileX targetFile = new FileX(parentFolder, "temp_" + j + "_.jpg", true);
                    addCombineXImages(originalImgSettings, slicePathsForX, i, targetFile, (combineOnX, posY) =>
                    {
                        onCreated?.InvokeIfNotNull(combineOnX);
                    });
                }
            }
        }
    }

    /// <summary>
    /// Loads the path given by Dequeue and passes its rows to collectAllBytes as the left part of
    /// the join.
    /// </summary>
    public static void addCombineXImages(OriginalImage originalImageSettings, List<FileX> slicePathsForX, int posY, FileX targetFile, Action<FileX, int> onImagesCombined)
    {
        int i = slicePathsForX.Count;

        FileX firstSlice = slicePathsForX.Dequeue();
        JpgHelper.loadImageFile(firstSlice, firstSliceByte =>
        {
            collectAllBytes(originalImageSettings, slicePathsForX, posY, targetFile, firstSliceByte, onImagesCombined);
        });
    }

    /// <summary>
    /// Loads the next path and appends its rows to the right of the rows collected so far. When no
    /// paths remain, it stores the joined width and height in originalImgSettings and saves the
    /// result, passing posY back with the file.
    /// </summary>
    private static void collectAllBytes(OriginalImage originalImgSettings, List<FileX> slicePathsForX, int posY, FileX targetFile, byte[][] otherSlicesBytes, Action<FileX, int> onImagesCombined)
    {
        int i = slicePathsForX.Count;
        FileX firstSlice = slicePathsForX.Dequeue();

        // The output has as many rows as the left part.
        byte[][] allSlicesByte = new byte[otherSlicesBytes.Length][];
        JpgHelper.loadImageFile(firstSlice, firstSliceByte =>
        {
            copyByteArrays(otherSlicesBytes, firstSliceByte, allSlicesByte);

            if (slicePathsForX.isNullOrEmpty())
            {
                // update width/height to new dimension
                originalImgSettings.width = allSlicesByte[0].Length / 3;
                originalImgSettings.height = allSlicesByte.Length;

                JpgHelper.saveImageFileAsync(targetFile, allSlicesByte, (img) => { onImagesCombined?.InvokeIfNotNull(img, posY); });
            }
        });
    }

    /// <summary>
    /// Row by row, copies the first array's row and then the second's into a new row twice the
    /// second's length, e.g. two 2048-pixel rows of 6144 bytes become one row of 12288. Indices run
    /// over secondArray, so firstArray needs at least as many rows, each no longer than the
    /// second's.
    /// </summary>
    private static void copyByteArrays(byte[][] firstArray, byte[][] secondArray, byte[][] bothArray)
    {
        // join slices together
        for (int scanlineCount = 0; scanlineCount < secondArray.Length; scanlineCount++)
        {
            byte[] combinedScanline = new byte[secondArray[0].Length * 2]; //this is current scanline
            firstArray[scanlineCount].CopyTo(combinedScanline, 0); //copy all from first chunk to new array
            secondArray[scanlineCount].CopyTo(combinedScanline, firstArray[scanlineCount].Length); //copy all from scanline 1 to new array
            bothArray[scanlineCount] = combinedScanline; //finally, join them
        }
    }

    /// <summary>
    /// Same null padding as the FileX overload, for pack lists. A pack without local sources is
    /// logged as an error but still stored.
    /// </summary>
    public static void insertAtIndex(List<SlicePack> sources, int localSourcesCount, int targetIndex, SlicePack slicePack)
    {
        while (sources.Count < localSourcesCount)
        {
            sources.Add(null);
        }

        if (sources[targetIndex] != null)
        {
            Debug.LogWarning("replacing existing sources[" + targetIndex + "] = " + sources[targetIndex] + " with uploadUrl = " + slicePack);
        }

        if (slicePack.localSources.isNullOrEmpty())
        {
            Debug.LogError("SlicePack is null/empty");
        }
        sources[targetIndex] = slicePack;
    }

    #endregion

    /// <summary>
    /// Passes the nearest power of two of the larger side (row count or row bytes / 3), and half of
    /// it, to resizeImage. It then sets the finest level to the new width / maxSliceSize, at least
    /// 1. Example: 6000 wide gives 8192 and 4096, then level 4; 1500 wide gives 2048 and level 1.
    /// </summary>
    private static void calcRescaledPotImage(byte[][] originalImage, out byte[][] resizedPotImage, out int slicesCount)
    {
        // resize pot
        double aSize = getNextPowerOfTwo(Mathf.Max(originalImage.Length, originalImage[0].Length / 3));
        resizedPotImage = JpgHelper.resizeImage(originalImage, (int)aSize, (int)(aSize/2));

        // highest needed level at max
        slicesCount = (resizedPotImage[0].Length / 3) / maxSliceSize;
        if (slicesCount < 1)
        {
            slicesCount = 1;
        }
    }
}
