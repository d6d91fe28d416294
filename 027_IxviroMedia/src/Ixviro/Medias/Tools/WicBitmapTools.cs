/*
 * Decodes image bytes and writes scaled previews through raw Windows Imaging Component COM
 * objects. GenerateImagePreview reads the whole file into memory and hands it to
 * GetBitmapFramesFromStream, which copies it into unmanaged memory, builds a WIC stream and
 * decoder over it and returns every frame. GenerateImagePreview then scales the first frame to fit
 * a box and encodes it with the encoder from GetBitmapEncoder. Every COM object and unmanaged
 * allocation created on the way is appended to one shared list, which FreeComObjectList releases
 * in reverse order, so frames must not be used after that list is freed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using Ixviro.Core.Enums;
using Ixviro.Core.Exceptions;
using Ixviro.Core.Tools;
using Ixviro.Media.Metadata;
using Ixviro.Media.WIC;

namespace Ixviro.Medias.Tools
{
    public class WICBitmapTools
    {
        /// <summary>
        /// Maps a format to its WIC container GUID with no preferred vendor; any format outside the
        /// six listed cases gives null.
        /// </summary>
        public static IWICBitmapEncoder GetBitmapEncoder(IWICComponentFactory wicFactory, FileFormats format)
        {
            switch (format)
            {
                case FileFormats.Bmp:
                    return wicFactory.CreateEncoder(Ixviro.Media.WIC.Consts.GUID_ContainerFormatBmp, null);
                case FileFormats.Gif:
                    return wicFactory.CreateEncoder(Ixviro.Media.WIC.Consts.GUID_ContainerFormatGif, null);
                case FileFormats.Jpeg:
                    return wicFactory.CreateEncoder(Ixviro.Media.WIC.Consts.GUID_ContainerFormatJpeg, null);
                case FileFormats.Png:
                    return wicFactory.CreateEncoder(Ixviro.Media.WIC.Consts.GUID_ContainerFormatPng, null);
                case FileFormats.Tiff:
                    return wicFactory.CreateEncoder(Ixviro.Media.WIC.Consts.GUID_ContainerFormatTiff, null);
                case FileFormats.Ico:
                    return wicFactory.CreateEncoder(Ixviro.Media.WIC.Consts.GUID_ContainerFormatIco, null);
            }
            return null;
        }

        /// <summary>
        /// The returned frames still depend on the stream, decoder and memory recorded in
        /// comObjects, so the caller frees that list only after it is done with the frames. The
        /// memory stream is read whole, regardless of its position.
        /// </summary>
        public static IList<IWICBitmapFrameDecode> GetBitmapFramesFromStream(IWICComponentFactory wicFactory, MemoryStream stream, IList<object> comObjects)
        {
            if (wicFactory == null) throw new InvalidArgumentException("wicFactory", "MissingArgument");
            if (stream == null) throw new InvalidArgumentException("stream", "MissingArgument");
            if (comObjects == null) comObjects = new List<object>();
            try
            {
                IWICStream wicStream = null;
                DllImports.CreateStream(wicFactory, out wicStream);
                // Each object is recorded as soon as it exists and before its HRESULT is checked,
                // so the catch block can release it even when a later step fails.
                comObjects.Add(wicStream);

                // The bytes are copied into CoTaskMem, and the pointer is kept in comObjects
                // instead of being freed here, so the memory stays alive while the stream and
                // decoder built over it are in use and is freed together with them.
                IntPtr pixels = Marshal.AllocCoTaskMem((int)stream.Length);
                System.Runtime.InteropServices.Marshal.Copy(stream.ToArray(), 0, pixels, (int)stream.Length);
                DllImports.InitializeFromMemory(wicStream, pixels, (uint)stream.Length);
                comObjects.Add(pixels);

                IWICBitmapDecoder decoder = null;
                int hresult = DllImports.CreateDecoderFromStream(wicFactory, wicStream, null, WICDecodeOptions.WICDecodeMetadataCacheOnLoad, out decoder);
                comObjects.Add(decoder);
                if (hresult != 0) throw Marshal.GetExceptionForHR(hresult);


                IList<IWICBitmapFrameDecode> frames = new List<IWICBitmapFrameDecode>();
                // A decoder with zero frames yields an empty list, not an error.
                uint framecount = decoder.GetFrameCount();
                for (int i = 0; i < framecount; i++)
                {
                    IWICBitmapFrameDecode output = null;
                    hresult = DllImports.GetFrame(decoder, (uint)i, out output);
                    comObjects.Add(output);
                    if (hresult != 0) throw Marshal.GetExceptionForHR(hresult);
                    frames.Add(output);
                }
                return frames;
            }
            catch (Exception ex)
            {
                // A failure releases the whole list, including any objects the caller added before
                // this call, and the cause is kept as the inner exception.
                FreeComObjectList(comObjects);
                throw new WrappedErrorException("Exceptions", "BitmapFrameSources", ex);
            }
        }

        /// <summary>
        /// Releases entries in reverse order of addition, so for the list built by
        /// GetBitmapFramesFromStream the frames go first, then the decoder, then the memory and
        /// stream under it. COM objects are released through their runtime wrapper and boxed IntPtr
        /// entries are freed as CoTaskMem; nulls and other objects are skipped. The list is then
        /// cleared, so a second call does nothing.
        /// </summary>
        public static void FreeComObjectList(IList<object> comObjects)
        {
            if (comObjects == null || comObjects.Count == 0) return;
            for (int i = comObjects.Count - 1; i >= 0; i--)
            {
                object obj = comObjects[i];
                if (obj != null)
                {
                    if (Marshal.IsComObject(obj)) Marshal.ReleaseComObject(obj);
                    else if (obj is IntPtr) Marshal.FreeCoTaskMem((IntPtr)obj);
                    continue;
                }
            }
            comObjects.Clear();
        }

        /// <summary>
        /// Writes a preview of the first frame of file to path, fitted inside size with its aspect
        /// ratio kept and encoded in outputFormat. The encoded bytes collect in memory and reach
        /// path only after both commits succeed; a file with no frames returns without creating
        /// path. Any failure is wrapped with the file and format added to Data, and the finally
        /// block releases every recorded object whichever way the method ends.
        /// </summary>
        public static void GenerateImagePreview(string file, Size size, string path, FileFormats outputFormat)
        {
            List<object> comObjects = new List<object>();
            try
            {
                IWICComponentFactory wicFactory = (IWICComponentFactory)new WICImagingFactory();
                comObjects.Add(wicFactory);
                IWICBitmapEncoder wicBitmapEncoder = GetBitmapEncoder(wicFactory, outputFormat);
                comObjects.Add(wicBitmapEncoder);
                using (FileStream stream = new FileStream(file, System.IO.FileMode.Open, FileAccess.Read))
                {
                    using (MemoryStream memory = new MemoryStream())
                    {
                        stream.CopyTo(memory);
                        // The file is closed once copied, since decoding works from the in-memory
                        // copy.
                        stream.Close();
                        IList<IWICBitmapFrameDecode> frames = GetBitmapFramesFromStream(wicFactory, memory, comObjects);
                        using (MemoryIStream fStream = new MemoryIStream())
                        {
                            wicBitmapEncoder.Initialize(fStream, WICBitmapEncoderCacheOption.WICBitmapEncoderNoCache);
                            IWICBitmapFrameDecode frame = frames.FirstOrDefault();
                            if (frame == null) return;
                            uint width = 0, height = 0;
                            frame.GetSize(out width, out height);
                            int newWidth = 0, newHeight = 0;

                            // The side that limits the fit is fitted to the box. For example,
                            // 4000x3000 into 200x200 gives 200x150, and 3000x4000 gives 150x200.
                            // The aspect ratios are compared, so the result stays inside size.
                            // A zero height can reach the division in the else branch.
                            if (width * size.Height > height * size.Width)
                            {
                                newWidth = (int)size.Width;
                                newHeight = (int)(height * size.Width / width);
                            }
                            else
                            {
                                newWidth = (int)(width * size.Height / height);
                                newHeight = (int)size.Height;
                            }

                            // CreateNewFrame fills the one-element array with the encoder options
                            // bag, which Initialize takes unchanged, so the frame is encoded with
                            // default options.
                            IPropertyBag2[] propertyBag = new IPropertyBag2[1];
                            IWICBitmapFrameEncode wicFrameEncode;
                            wicBitmapEncoder.CreateNewFrame(out wicFrameEncode, propertyBag);
                            comObjects.Add(wicFrameEncode);
                            IPropertyBag2 wicPB = propertyBag[0];
                            comObjects.Add(wicPB);
                            wicFrameEncode.Initialize(wicPB);
                            wicFrameEncode.SetSize((uint)newWidth, (uint)newHeight);

                            var wicScaler = wicFactory.CreateBitmapScaler();
                            comObjects.Add(wicScaler);
                            // The scaler resamples the decoded frame to the target size with Fant
                            // interpolation, and WriteSource pulls its pixels.
                            wicScaler.Initialize(frame, (uint)newWidth, (uint)newHeight, WICBitmapInterpolationMode.WICBitmapInterpolationModeFant);

                            // The frame is committed before the encoder; committing the encoder
                            // completes the container in fStream.
                            wicFrameEncode.WriteSource(wicScaler, null);
                            wicFrameEncode.Commit();
                            wicBitmapEncoder.Commit();


                            // The whole in-memory buffer is copied into a file at path, which
                            // FileMode.Create creates or truncates.
                            fStream.Seek(0, System.IO.SeekOrigin.Begin);
                            using (FileStream newFile = new FileStream(path, System.IO.FileMode.Create, FileAccess.Write))
                            {
                                newFile.Write(fStream.ToArray(), 0, (int)fStream.Length);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                WrappedErrorException gErr = new WrappedErrorException("Exceptions", "ImagePreview", ex);
                gErr.Data.Add("File", file);
                gErr.Data.Add("OutputFormat", outputFormat);
                throw gErr;
            }
            finally
            {
                FreeComObjectList(comObjects);
            }
        }
    }
}
