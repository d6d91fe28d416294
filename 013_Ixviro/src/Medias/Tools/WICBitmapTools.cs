/*
 * Uses the Windows Imaging Component COM API to decode an image file and re-encode its first
 * frame, scaled to fit a bounding size, into a chosen container format. GenerateImagePreview
 * drives the work: it creates the factory and an encoder through GetBitmapEncoder, reads the file
 * into memory, and decodes it with GetBitmapFramesFromStream. It then scales and encodes the first
 * frame and writes the result to disk. Each COM object and unmanaged buffer created along the way
 * goes into one shared list, which FreeComObjectList releases in reverse order when the work ends
 * or fails.
 */
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Media.WIC;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;

namespace Ixviro.Medias.Tools
{
    /// <summary>
    /// WIC kitaplığı için yardımcı sınıftır.
    /// </summary>
    public class WICBitmapTools
    {
        /// <summary>
        /// Belirtilen kod çözücü ile kodlayıcı döndürür.
        /// </summary>
        /// <param name="wicFactory"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static IWICBitmapEncoder GetBitmapEncoder(IWICComponentFactory wicFactory, FileFormats format)
        {
            // Each handled enum value maps to its WIC container GUID, and no encoder options are
            // passed.
            switch (format)
            {
                case FileFormats.Bitmap:
                    return wicFactory.CreateEncoder(Consts.GUID_ContainerFormatBmp, null);
                case FileFormats.Gif:
                    return wicFactory.CreateEncoder(Consts.GUID_ContainerFormatGif, null);
                case FileFormats.Ico:
                    return wicFactory.CreateEncoder(Consts.GUID_ContainerFormatIco, null);
                case FileFormats.Jpeg:
                    return wicFactory.CreateEncoder(Consts.GUID_ContainerFormatJpeg, null);
                case FileFormats.Png:
                    return wicFactory.CreateEncoder(Consts.GUID_ContainerFormatPng, null);
                case FileFormats.Tiff:
                    return wicFactory.CreateEncoder(Consts.GUID_ContainerFormatTiff, null);
            }
            // Any other format yields null; GenerateImagePreview then adds null to its cleanup
            // list, which FreeComObjectList skips, and fails at encoder.Initialize inside its
            // catch.
            return null;
        }

        /// <summary>
        /// İçi doldurulmuş <see cref="MemoryStream"/> den çerçeveleri okuyup
        /// döndürür.
        /// </summary>
        /// <param name="wicFactory">Kullanılacak
        /// <see cref="IWICComponentFactory"/> örneği</param>
        /// <param name="stream">İçi doldurulmuş <see cref="MemoryStream"/></param>
        /// <param name="comObjects">İşimiz bittikten sonra açığa çıkartmak
        /// için gereken <paramref name="comObjects"/> listesi</param>
        /// <returns>Okunan <see cref="IWICBitmapFrameDecode"/> listesi</returns>
        public static IList<IWICBitmapFrameDecode> GetBitmapFramesFromStream(
                    IWICComponentFactory wicFactory,
                    MemoryStream stream,
                    IList<object> comObjects)
        {
            if (wicFactory == null)
                throw new InvalidArgumentException(nameof(wicFactory), "wicFactory boş olamaz.");

            if (stream == null)
                throw new InvalidArgumentException(nameof(stream), "stream boş olamaz.");

            // When no list is passed, a local one is used, and the objects put into it are
            // released here only on failure.
            if (comObjects == null)
                comObjects = new List<object>();

            try
            {
                // Okunan çerçevleri bu listede tutacağız.
                IWICBitmapFrameDecode currentFrame = null;
                var frames = new List<IWICBitmapFrameDecode>();
                IWICStream wicStream = null;

                // Geçici depolama adresi
                IntPtr content;

                IWICBitmapDecoder decoder = null;
                int hResult;

                // The stream goes into the cleanup list right away so that a later failure
                // releases it too.
                wicFactory.CreateStream(out wicStream);
                comObjects.Add(wicStream);

                // The managed bytes are copied into a CoTaskMem block because InitializeFromMemory
                // reads from that unmanaged memory; the block must stay alive as long as the
                // stream and decoder use it.
                content = Marshal.AllocCoTaskMem((int)stream.Length);
                Marshal.Copy(stream.ToArray(), 0, content, (int)stream.Length);

                wicStream.InitializeFromMemory(content, (uint)stream.Length);
                // Storing the IntPtr in the list lets FreeComObjectList free the block with
                // FreeCoTaskMem instead of releasing it as a COM object.
                comObjects.Add(content);

                // Okuma işlemini başlat.
                // Hata var ise yakala ve exception fırlat.
                hResult = wicFactory.CreateDecoderFromStream(wicStream, null,
                        WICDecodeOptions.WICDecodeMetadataCacheOnLoad, out decoder);
                // The decoder is listed before hResult is checked, so a partial result is still
                // cleaned up; a null entry is simply skipped.
                comObjects.Add(decoder);

                if (hResult != 0)
                    throw Marshal.GetExceptionForHR(hResult);

                currentFrame = null;

                // Çerçeveleri okumaya
                // başlayalım.
                uint frameCount = decoder.GetFrameCount();
                int frameCounter = 0;

                // Frames are read in index order from 0 to frameCount - 1; a frame count of zero
                // returns an empty list.
                while (frameCounter < frameCount)
                {
                    currentFrame = null;

                    hResult = decoder.GetFrame((uint)frameCounter, out currentFrame);
                    // Returned frames are the same objects held in comObjects, so callers must
                    // finish with them before the list is freed.
                    comObjects.Add(currentFrame);

                    // Hata var ise yakala ve exception fırlat.
                    if (hResult != 0)
                        throw Marshal.GetExceptionForHR(hResult);

                    // Bitmap listesine :)
                    frames.Add(currentFrame);

                    frameCounter++;
                }
                return frames;
            }
            catch (Exception er)
            {
                // Her ne hatayı gezdiymşsen..... :))
                FreeComObjectList(comObjects);
                // The list is shared with the caller, so objects the caller added earlier, such as
                // GenerateImagePreview's factory and encoder, are released here too; the list is
                // then empty, and a later FreeComObjectList call does nothing.
                throw new WrappedErrorException("_INTERNAL_WIC_ERROR_", "WIC işlemi sırasında bir hata oluştu. Hata kaydına bakınız.", er);
            }
        }

        /// <summary>
        /// COM nesnelerimizi siliyoruz!
        /// </summary>
        /// <param name="comObjects">Listenin kendisi</param>
        public static void FreeComObjectList(IList<object> comObjects)
        {
            if (comObjects != null)
            {
                // Sondan başlayıp
                // sil!
                for (int i = comObjects.Count - 1; i >= 0; i--)
                {
                    // Walking backwards releases objects in the reverse order of creation, so
                    // frames go before their decoder and the decoder before its stream.
                    var comObject = comObjects[i];
                    if (comObject != null)
                    {
                        // A boxed IntPtr is a CoTaskMem block, not a COM object, so it is freed
                        // and the loop moves on.
                        if (comObject is IntPtr)
                        {
                            Marshal.FreeCoTaskMem((IntPtr)comObject);
                            continue;
                        }

                        // Each entry drops one runtime-callable-wrapper reference, so an object
                        // listed twice is released twice; other managed objects are ignored.
                        if (Marshal.IsComObject(comObject))
                            Marshal.ReleaseComObject(comObject);
                    }
                }
                // Clearing makes repeated calls harmless.
                comObjects.Clear();
            }
        }

        /// <summary>
        /// Belirtilen dosyayı verilen özelliklere sahip bir png resmine dönüştürüp
        /// ya da resim önizlem boyutlarına getirir.
        /// </summary>
        /// <param name="file">Üzerinden işlem yapılacak dosya.</param>
        /// <param name="size">Resim boyutları.</param>
        /// <param name="path">Resmin kaydedileceği yol.</param>
        /// <param name="outputFormat">Kaydetme formatı, png, ico, vs.</param>
        public static void GenerateImagePreview(string file, Size size, string path, FileFormats outputFormat)
        {
            List<object> comObjects = new List<object>();
            try
            {

                // The factory is the first entry, so the reverse-order cleanup releases it last.
                var wicFactory = new WICImagingFactory() as IWICComponentFactory;

                comObjects.Add(wicFactory);

                var encoder = GetBitmapEncoder(wicFactory, outputFormat);
                comObjects.Add(encoder);

                // The whole file is buffered in memory because GetBitmapFramesFromStream needs a
                // complete MemoryStream to copy.
                using (var inputStream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    using (var stream = new MemoryStream())
                    {
                        inputStream.CopyTo(stream);
                        inputStream.Close();

                        var framesFromStream
                                        = WICBitmapTools.GetBitmapFramesFromStream(wicFactory, stream, comObjects);

                        using (MemoryIStream outputStream = new MemoryIStream())
                        {
                            // The encoder writes into the in-memory stream, and the file on disk
                            // is created only after both commits succeed.
                            encoder.Initialize(outputStream, WICBitmapEncoderCacheOption.WICBitmapEncoderNoCache);
                            // Only the first frame is used. With no frames, no file is written and
                            // the method returns normally after cleanup.
                            var frame = framesFromStream.FirstOrDefault();
                            if (frame != null)
                            {
                                IWICBitmapFrameEncode frameEncode;
                                IWICBitmapScaler scaler;
                                // CreateNewFrame fills this one-element array with the
                                // encoder-option property bag, which must be passed to
                                // frameEncode.Initialize.
                                IPropertyBag2[] optns = new IPropertyBag2[1];
                                IPropertyBag2 propertyBag;

                                uint frameWidth = 0, frameHeight = 0;

                                encoder.CreateNewFrame(out frameEncode, optns);
                                propertyBag = optns[0];
                                comObjects.Add(propertyBag);

                                frame.GetSize(out frameWidth, out frameHeight);

                                // The frame is fitted inside size with its aspect ratio kept. For
                                // 800x600 into 200x200: width 200, height 600*200/800 = 150. For
                                // 600x800: height would be 266, over 200, so height becomes 200
                                // and width 600*200/800 = 150. Smaller frames are scaled up, since
                                // nothing caps the result at the frame's own size.
                                int restizeWidth = 0;
                                int resizeHeight = 0;

                                restizeWidth = (int)size.Width;
                                // The uint multiplied by a double is computed in floating point,
                                // so the value is only truncated at the final int cast.
                                resizeHeight = (int)(frameHeight * size.Width / frameWidth);

                                if (resizeHeight > (int)size.Height)
                                {
                                    resizeHeight = (int)size.Height;
                                    restizeWidth = (int)(frameWidth * size.Height / frameHeight);
                                }

                                // WIC needs Initialize on the frame encoder before SetSize and
                                // WriteSource.
                                frameEncode.Initialize(propertyBag);
                                comObjects.Add(frameEncode);

                                frameEncode.SetSize((uint)restizeWidth, (uint)resizeHeight);

                                var bitmapScaler = wicFactory.CreateBitmapScaler();
                                comObjects.Add(bitmapScaler);

                                // The scaler wraps the decoded frame and yields pixels at the
                                // target size as WriteSource pulls them.
                                bitmapScaler.Initialize(frame, (uint)restizeWidth, (uint)resizeHeight, WICBitmapInterpolationMode.WICBitmapInterpolationModeFant);
                                frameEncode.WriteSource(bitmapScaler, null);
                                // The frame must be committed before the encoder; the encoder's
                                // Commit finishes the container data in outputStream.
                                frameEncode.Commit();

                                encoder.Commit();

                                outputStream.Seek(0, SeekOrigin.Begin);
                                // FileMode.Create overwrites any existing file at path.
                                using (var output = new FileStream(path, FileMode.Create, FileAccess.Write))
                                {
                                    output.Write(outputStream.ToArray(), 0, (int)outputStream.Length);
                                }
                                return;
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                // Any failure, including one already wrapped by GetBitmapFramesFromStream, is
                // wrapped again with the input file and output format stored in Data.
                throw new WrappedErrorException("_INTERNAL_WIC_ERROR_", "WIC hatası", er)
                {
                    Data =
                    {
                        {"Data", file },
                        {"OutputFormat", outputFormat }
                    }
                };

            }
            finally
            {
                // This runs after success, failure and the early return alike, so every listed
                // object is released, including the encoder after its output is saved.
                if (comObjects != null)
                    FreeComObjectList(comObjects);
            }
        }
    }
}
