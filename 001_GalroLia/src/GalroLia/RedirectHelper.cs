/*
 * Routes a downloaded file by its extension. pdf and png files are queued on conversionQueue for
 * conversion to jpg, and any other extension is passed through unchanged. Each queued task blocks
 * its worker, polling a flag every 10 ms until the converter's callback fires. Once the converted
 * or original file is ready, the preview screen opens when requested and the file exists, and
 * OnSucc receives it.
 */
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using System;
using UcHoloplayer.DataModel;
using System.Threading;
using UnityEngine;

namespace GalroLia
{
	public static class RedirectHelper
	{
		public static void ConvertDownloadedFile (SimpleUiScreen ui, TaskQueueV3<bool> conversionQueue, FileX downloadedFile, Project project, SlideContainer slideContainer, bool showPreview = true, Action<FileX> OnSucc = null)
		{
			// A missing extension reports null to OnSucc and queues nothing.
			if (string.IsNullOrEmpty(downloadedFile.extension))
			{
				OnSucc.InvokeIfNotNull (null);
				return;
			}

			// The extension is lowercased first, so "PDF" also matches.
			if ("pdf".Equals (downloadedFile.extension.ToLower ())) {
				conversionQueue.addTask (() => {
					bool converted = false;
					try 
					{
						PdfConverter.convertToJpg (downloadedFile, (convertedFile) => {
							if (showPreview && convertedFile.isNotNullAndExists()) 
							{
								showNextScreen (ui, convertedFile, project, slideContainer);
							}
							OnSucc.InvokeIfNotNull (convertedFile);
							converted = true;
						});
					} catch (Exception e) 
					{
						// If convertToJpg throws synchronously, the task ends with a wrapped
						// exception and never reaches the wait loop.
						converted = true;
						throw new Exception ("failed converting pdf to jpg: " + e);
					}

					// This loop ends only when the converter calls its callback, which it checks
					// for every 10 ms.
					while (!converted) 
					{
						Thread.Sleep (10);
					}
					return true;
				});
			} else if ("png".Equals (downloadedFile.extension.ToLower ())) {
				conversionQueue.addTask (() => {
					bool converted = false;
					try 
					{
						ImageConverter.convertToJpg (downloadedFile, (convertedFile) => {
							if (showPreview && convertedFile.isNotNullAndExists()) 
							{
								showNextScreen (ui, convertedFile, project, slideContainer);
							}

							OnSucc.InvokeIfNotNull (convertedFile);
							converted = true;
						});
					} catch (Exception e) 
					{
						converted = true;
						throw new Exception ("failed converting pdf to jpg: " + e);
					}
					while (!converted) 
					{
						Thread.Sleep (10);
					}
					return true;
				});
			}
			else
			{
				// Other extensions, such as jpg, skip conversion, and the preview opens only when
				// the file exists.
				if (showPreview && downloadedFile.isNotNullAndExists())
				{
					showNextScreen (ui, downloadedFile, project, slideContainer);
				}
				OnSucc.InvokeIfNotNull (downloadedFile);
			}
			
		}

		static void showNextScreen (SimpleUiScreen ui, FileX downloadedFile, Project project, SlideContainer slideContainer)
		{
			ui.show (new SheetPreviewUIV2(project, slideContainer, downloadedFile));
		}
	}
}
