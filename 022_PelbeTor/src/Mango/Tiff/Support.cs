/*
 * Reads and writes TIFF images held as 2-D single-channel or 3-D three-channel arrays, moving data
 * between array memory and scanlines with byte-level block copies. Public Write and WriteRgb
 * overloads validate their inputs and open the file for writing. They pass each image to a private
 * writer that sets the directory tags, writes the rows and closes the directory, so several images
 * become successive directories in one file. Public Read overloads select directories in order and
 * call private readers, which check the tags against the element type before copying strips or
 * tiles into a new array. Position and resolution carry a spatial reference or extent, scaled by
 * 10000 in both directions, and the element type T decides bit depth and sample format: only byte,
 * ushort, uint and float map to a bit depth.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cyvirel.ImageMath;
using FenteRia;
using LibTiff = Mango.Tiff;

namespace Mango.Tiff {
   /// <summary> This class only contains static methods for reading and
   ///  writing TIFF files containing an single image or multiple images.</summary>
   public static class Support {
      /// <summary>
      /// Values written into the position, resolution and resolution-unit tags; a writer given null
      /// uses the default below, and negative X or Y is rejected when the tags are set.
      /// </summary>
      public class SpatialReference {
         public float X;
         public float Y;
         /// <summary>
         /// Written to both the X and Y resolution tags, so it describes square pixels; when built
         /// from an extent it is 10000 divided by the pixel width.
         /// </summary>
         public float Resolution;
         /// <summary>
         /// Cast to ushort for the RESOLUTIONUNIT tag; readExtent only recovers an extent when this
         /// is the TIFF centimeter unit (value 3).
         /// </summary>
         public LibTIFF.ResultUnitType ResolutionUnit;
      }

      /// <summary> Default spatial reference in case user doesn't define one.</summary>
      private static SpatialReference defaultSpatialReference = new SpatialReference {
         ResolutionUnit = LibTIFF.ResultUnitType.NONE,
         X = 1,
         Y = 1,
         Resolution = 1
      };

      #region Writing functions

      /// <summary> Write one image to a file.</summary>
      public static void Write<T>(T[,] image, string path, string description = null, SpatialReference spatialReference = null) {
         // The using block disposes the file even if a tag or scanline write throws; the image
         // becomes the file's only directory.
         if (image == null) throw new ArgumentNullException("image");
         using (Tiff t = LibTiff.Tiff.Open(path, "w")) {
            writeImage(t, image, description, spatialReference);
         }
      }

      /// <summary> Write one image to a file.</summary>
      public static void Write<T>(T[,] image, string path, RectangleD extent, string description = null) {
         if (image == null) throw new ArgumentNullException("image");
         // The extent is turned into a position and resolution using the image's width and height;
         // see extentToSpatialReference for the scaling.
         Write(image, path, description, extentToSpatialReference(extent, image.Size()));
      }

      /// <summary> Write one RGB image to a file.</summary>
      public static void WriteRgb<T>(T[,,] image, string path, bool swapRedAndBlue, 
         string description = null, SpatialReference spatialReference = null) {
         if (image == null) throw new ArgumentNullException("image");
         // With swapRedAndBlue the first and third channels are exchanged before the bytes are
         // written; the image must have exactly three layers or writeRgbImage throws.
         using (Tiff t = LibTiff.Tiff.Open(path, "w")) {
            writeRgbImage(t, image, swapRedAndBlue, description, spatialReference);
         }
      }

      /// <summary> Write one RGB image to a file.</summary>
      public static void WriteRgb<T>(T[,,] image, string path, bool swapRedAndBlue, RectangleD extent, string description = null) {
         if (image == null) throw new ArgumentNullException("image");
         using (Tiff t = LibTiff.Tiff.Open(path, "w")) {
            // Same as the spatial-reference overload, with the reference derived from the extent
            // and the image's pixel counts.
            writeRgbImage(t, image, swapRedAndBlue, description, extentToSpatialReference(extent, image.Size()));
         }
      }

      /// <summary> Write multiple images to a file.</summary>
      public static void Write<T>(List<T[,]> imageList, string path, List<string> descriptionList = null, 
         List<SpatialReference> spatialList = null) {
         if (imageList == null) throw new ArgumentNullException("imageList");
         // Descriptions must match images one to one when given, and this is checked before the
         // file is opened, so a mismatched call creates no file.
         if (descriptionList != null && descriptionList.Count != imageList.Count) {
            throw new ArgumentException(string.Format(
               "descriptionList,count ({0}) != imageList.Count ({1})", descriptionList.Count, imageList.Count));
         }
         using (Tiff t = LibTiff.Tiff.Open(path, "w")) {
            // Each image is written as its own directory in list order; a null entry, or one whose
            // size differs from the first, throws after the earlier directories have already been
            // written.
            for (var i = 0; i < imageList.Count; i++) {
               var image = imageList[i];
               if (image == null) throw new ArgumentNullException("image");
               if (image.Size() != imageList[0].Size()) {
                  throw new ArgumentException("all images must be the same size");
               }
               // After the count check the Count > i test is true whenever the list exists, so
               // only a null list yields an empty description, which setTagsGeneral then skips.
               var description = descriptionList != null && descriptionList.Count > i ? descriptionList[i] : string.Empty;
               // spatialList is indexed without a length check, so when given it needs an entry
               // for every image; a null list or null entry falls back to the default reference.
               var spatialReference = spatialList != null ? spatialList[i] : null;
               writeImage(t, image, description, spatialReference);
            }
         }
      }

      /// <summary> Write multiple images to a file.</summary>
      public static void Write<T>(List<T[,]> imageList, string path, RectangleD extent, List<string> descriptionList = null) {
         if (imageList == null) throw new ArgumentNullException("imageList");
         if (descriptionList != null && descriptionList.Count != imageList.Count) {
            throw new ArgumentException(string.Format(
               "descriptionList,count ({0}) != imageList.Count ({1})", descriptionList.Count, imageList.Count));
         }
         using (Tiff t = LibTiff.Tiff.Open(path, "w")) {
            for (int i = 0; i < imageList.Count; i++) {
               var image = imageList[i];
               if (image == null) throw new ArgumentNullException("image");
               if (image.Size() != imageList[0].Size()) {
                  throw new ArgumentException("all images must be the same size");
               }
               // Every directory gets the same extent, and since all images share one size the
               // resulting spatial reference is the same for each.
               var spatialReference = extentToSpatialReference(extent, image.Size());
               var description = descriptionList != null && descriptionList.Count > i ? descriptionList[i] : string.Empty;
               writeImage(t, image, description, spatialReference);
            }
         }
      }

      /// <summary> Write multiple images to a file.</summary>
      public static void WriteRgb<T>(List<T[,,]> imageList, string path, bool swapRedAndBlue, List<string> descriptionList = null, 
         List<SpatialReference> spatialList = null) {
         if (imageList == null) throw new ArgumentNullException("imageList");
         if (descriptionList != null && descriptionList.Count != imageList.Count) {
            throw new ArgumentException(string.Format(
               "descriptionList,count ({0}) != imageList.Count ({1})", descriptionList.Count, imageList.Count));
         }
         using (Tiff t = LibTiff.Tiff.Open(path, "w")) {
            for (int i = 0; i < imageList.Count; i++) {
               var image = imageList[i];
               if (image == null) throw new ArgumentNullException("image");
               // RGB lists also require the same layer count as the first image; writeRgbImage
               // further requires that count to be three.
               if (image.Size() != imageList[0].Size() || image.Layers() != imageList[0].Layers()) {
                  throw new ArgumentException("all images must be the same size");
               }
               var description = descriptionList != null && descriptionList.Count > i ? descriptionList[i] : string.Empty;
               var spatialReference = spatialList != null ? spatialList[i] : null;
               writeRgbImage(t, image, swapRedAndBlue, description, spatialReference);
            }
         }
      }

      /// <summary> Write multiple images to a file.</summary>
      public static void WriteRgb<T>(List<T[,,]> imageList, string path, bool swapRedAndBlue, RectangleD extent, 
         List<string> descriptionList = null) {
         if (imageList == null) throw new ArgumentNullException("imageList");
         if (descriptionList != null && descriptionList.Count != imageList.Count) {
            throw new ArgumentException(string.Format(
               "descriptionList,count ({0}) != imageList.Count ({1})", descriptionList.Count, imageList.Count));
         }
         using (Tiff t = LibTiff.Tiff.Open(path, "w")) {
            for (int i = 0; i < imageList.Count; i++) {
               var image = imageList[i];
               if (image == null) throw new ArgumentNullException("image");
               if (image.Size() != imageList[0].Size() || image.Layers() != imageList[0].Layers()) {
                  throw new ArgumentException("all images must be the same size");
               }
               var description = descriptionList != null && descriptionList.Count > i ? descriptionList[i] : string.Empty;
               var spatialReference = extentToSpatialReference(extent, image.Size());
               writeRgbImage(t, image, swapRedAndBlue, description, spatialReference);
            }
         }
      }
      #endregion

      #region Reading functions

      /// <summary> Read one image from a file.</summary>
      public static string Read<T>(string path, out T[,] image) {
         RectangleD extent;
         // The extent is read and thrown away.
         return Read(path, out image, out extent);
      }

      /// <summary> Read one image from a file.</summary>
      public static string Read<T>(string path, out T[,] image, out RectangleD extent) {
         using (Tiff t = LibTiff.Tiff.Open(path, "r")) {
            // No directory is selected, so the first one in the file is read; its description, or
            // an empty string, is returned.
            return readImage(t, out image, out extent);
         }
      }

      /// <summary> Read one RGB image from a file.</summary>
      public static string ReadRgb<T>(string path, out T[,,] image) {
         RectangleD extent;
         return ReadRgb(path, out image, out extent);
      }

      /// <summary> Read one RGB image from a file.</summary>
      public static string ReadRgb<T>(string path, out T[,,] image, out RectangleD extent) {
         using (Tiff t = LibTiff.Tiff.Open(path, "r")) {
            // RGB reads reject float element types and tiled files; see readRgbImage.
            return readRgbImage(t, out image, out extent);
         }
      }

      /// <summary> Read one or more images from a file.</summary>
      public static List<string> ReadMultiple<T>(string path, out List<T[,]> imageList, int nImagesToLoad = int.MaxValue) {
         RectangleD extent;
         return ReadMultiple<T>(path, out imageList, out extent, nImagesToLoad);
      }

      /// <summary> Read one or more images from a file.</summary>
      public static List<string> ReadMultiple<T>(string path, out List<T[,]> imageList, out RectangleD extent, 
         int nImagesToLoad = int.MaxValue) {
         // The outputs are set before the loop, so a file with zero directories gives an empty
         // list and RectangleD.Empty.
         imageList = new List<T[,]>();
         extent = RectangleD.Empty;
         using (Tiff t = LibTiff.Tiff.Open(path, "r")) {
            var descriptionList = new List<string>();
            // The request is clamped to the directories present, and a zero or negative request
            // reads nothing; for example 5 directories with the default int.MaxValue reads all 5.
            nImagesToLoad = Math.Min(nImagesToLoad, t.NumberOfDirectories);
            for (int i = 0; i < nImagesToLoad; ++i) {
               t.SetDirectory(i);
               T[,] image;
               // extent is overwritten on each pass, so the caller receives the extent of the last
               // image read.
               descriptionList.Add(readImage(t, out image, out extent));
               imageList.Add(image);
            }
            return descriptionList;
         }
      }

      /// <summary> Read one or more RGB images from a file.
      /// Assumes same size and number of layers for every image.</summary>
      /// <returns>A list of descriptions as read from the Tiff file. </returns>
      public static List<string> ReadRgbMultiple<T>(string path, out List<T[,,]> imageList) {
         RectangleD extent;
         return ReadRgbMultiple<T>(path, out imageList, out extent);
      }

      /// <summary> Read one or more RGB images from a file.
      /// Assumes same size and number of layers for every image.</summary>
      public static List<string> ReadRgbMultiple<T>(string path, out List<T[,,]> imageList, out RectangleD extent) {
         imageList = new List<T[,,]>();
         extent = RectangleD.Empty;
         using (Tiff t = LibTiff.Tiff.Open(path, "r")) {
            var descriptionList = new List<string>();
            // Unlike ReadMultiple there is no limit, so every directory is read.
            int nImages = t.NumberOfDirectories;
            for (int i = 0; i < nImages; ++i) {
               t.SetDirectory(i);
               T[,,] image;
               // As in ReadMultiple, the returned extent is that of the last directory.
               descriptionList.Add(readRgbImage(t, out image, out extent));
               imageList.Add(image);
            }
            return descriptionList;
         }
      }
      #endregion

      #region Private methods for writing

      /// <summary> Write a single image to a scene. If the bitmap is 24 bit, then you should instead call writeRgbImage.</summary>
      private static void writeImage<T>(Tiff t, T[,] image, string description, SpatialReference sr) {
         // The element type fixes bit depth and sample format; getBitsPerPixel throws for an
         // unsupported type before any tag is written.
         var typeCode = Type.GetTypeCode(typeof(T));
         int bitsPerPixel = getBitsPerPixel(typeCode);
         var size = image.Size();
         setTagsGeneral(t, size, 1, typeCode, bitsPerPixel, description, sr);

         // Example: a 100-column ushort image gives 100 * 16 / 8 = 200 bytes per scanline.
         var bytesPerRow = size.Width * bitsPerPixel / 8;
         var buffer = new byte[bytesPerRow];
         for (var row = 0; row < size.Height; row++) {
            // Buffer.BlockCopy addresses a multidimensional array as its flat row-major bytes, and
            // T[,] is stored [row, column], so row r starts at byte r * bytesPerRow.
            Buffer.BlockCopy(image, row * bytesPerRow, buffer, 0, bytesPerRow);
            t.WriteScanline(buffer, row);
         }
         // Closes the current directory so that the next image written to the same file starts a
         // new one.
         t.WriteDirectory();
      }

      /// <summary> Write a single RGB image to a scene.</summary>
      private static void writeRgbImage<T>(Tiff t, T[,,] image, bool swapRedAndBlue, string description, SpatialReference sr) {
         var layers = image.Layers();
         // Three layers are needed because the tags mark the data as RGB with three samples per
         // pixel.
         if (layers != 3) {
            throw new ArgumentException("This function should only be used on RGB images.");
         }

         var typeCode = Type.GetTypeCode(typeof(T));
         var bitsPerPixel = getBitsPerPixel(typeCode);
         var size = image.Size();

         // before writing, swap red and blue bytes
         if (swapRedAndBlue) image = swapRedAndBlue_Equals(image, typeCode);

         // Swapping keeps the dimensions, so the size passed here equals the one computed above.
         setTagsGeneral(t, image.Size(), layers, typeCode, bitsPerPixel, description, sr);

         // write image
         var bytesPerRow = layers * size.Width * bitsPerPixel / 8;
         var buffer = new byte[bytesPerRow];
         for (var row = 0; row < size.Height; row++) {
            // Layers are the innermost dimension, so each pixel's samples sit together, matching
            // the contiguous planar layout set in setTagsGeneral; for example 50 columns of 3-byte
            // pixels give 150 bytes per row.
            Buffer.BlockCopy(image, row * bytesPerRow, buffer, 0, bytesPerRow);
            t.WriteScanline(buffer, row);
         }
         t.WriteDirectory();
      }

      /// <summary> Translates an extent into a spatial reference suitable for Mango.</summary>
      private static SpatialReference extentToSpatialReference(RectangleD extent, Size size) {
         // Pixel size is the extent size over the image size. Example: left 20000, top 50000,
         // width 1000 over 100 columns gives pixel width 10, so X = 2, Y = 5, Resolution = 1000;
         // readExtent turns these back into 20000, 50000 and 10 * 100 = 1000. Only the pixel width
         // enters the resolution, so the height read back is pixel width times rows.
         var pixelSize = extent.Size / size;
         return new SpatialReference {
            X = (float)extent.Left / 10000,
            Y = (float)extent.Top / 10000,
            Resolution = 10000 / (float)pixelSize.Width,
            ResolutionUnit = LibTIFF.ResultUnitType.CENTIMETER
         };
      }

      #region Setting tags
      /// <summary> Set the general tags for writing to a Tiff file.</summary>
      private static void setTagsGeneral(Tiff t, Size size, int layers, TypeCode typeCode, int bitsPerPixel,
         string description, SpatialReference sr) {
         // A null reference takes the shared default: no resolution unit, positions of 1 and a
         // resolution of 1.
         if (sr == null) sr = defaultSpatialReference;
         // Negative positions throw before any tag is set, so nothing of this directory has been
         // written yet.
         if (sr.X < 0 || sr.Y < 0) {
            throw new ArgumentOutOfRangeException();
         }

         //write description before the tags because in LibTiff the buffer is reset when
         //a new TIFF directory is created.
         if (!String.IsNullOrWhiteSpace(description)) {
            t.ImageDescription = description;
         }
         t.ImageWidth = size.Width;
         t.ImageLength = size.Height;
         t.SamplesPerPixel = layers;
         t.BitsPerSample = bitsPerPixel;
         t.Compression = LibTIFF.CompressionType.LZW;
         t.PlanarConfig = LibTIFF.PlanarConfigType.CONTIG;
         // Orientation 1 is the TIFF top-left origin, matching the order in which array rows are
         // written, row 0 first.
         t.SetField(LibTIFF.TiffTag.ORIENTATION, (ushort)1);
         // A single strip holds the whole image.
         t.RowsPerStrip = size.Height;
         // Only float maps to IEEE floating point; byte, ushort and uint are tagged as unsigned
         // integers.
         t.SetField(LibTIFF.TiffTag.SAMPLEFORMAT, typeCode == TypeCode.Single ? (ushort)LibTIFF.SampleFormatType.IEEEFP : (ushort)LibTIFF.SampleFormatType.UINT);
         // Three samples are tagged RGB; any other count, including one, is tagged
         // minimum-is-black grayscale.
         t.Photometric = layers == 3 ? LibTIFF.PhotometricType.RGB : LibTIFF.PhotometricType.MINISBLACK;

         // for spatial referencing
         t.SetField(LibTIFF.TiffTag.RESOLUTIONUNIT, (ushort) sr.ResolutionUnit);
         // The same resolution value goes into both the X and Y tags.
         t.SetField(LibTIFF.TiffTag.XRESOLUTION, sr.Resolution);
         t.SetField(LibTIFF.TiffTag.YRESOLUTION, sr.Resolution);
         t.SetField(LibTIFF.TiffTag.XPOSITION, sr.X);
         t.SetField(LibTIFF.TiffTag.YPOSITION, sr.Y);
      }
      #endregion

      #endregion

      #region Private methods for reading
      #region Reading functions
      /// <summary> Read one image or a single layer of a stacked image.</summary>
      private static string readImage<T>(Tiff t, out T[,] image, out RectangleD extent) {
         // Tags are checked before allocation, so a file whose bit depth, sample count,
         // photometric or sample format does not fit T throws InvalidDataException; tiled layout
         // is allowed here.
         var typeCode = Type.GetTypeCode(typeof(T));
         int bitsPerPixel = getBitsPerPixel(typeCode);
         getTagsGeneral(t, bitsPerPixel, 1, typeCode, true);

         Size size = new Size(t.ImageWidth, t.ImageLength);
         int bytesPerRow = getBytesPerRow(size, 1, bitsPerPixel);
         // The array is [height, width] so its flat byte layout lines up with consecutive
         // scanlines.
         image = new T[size.Height, size.Width];

         // Tiled files go through readTiledImage; striped files are read one scanline at a time
         // and copied to byte offset row * bytesPerRow.
         if (t.IsTiled) {
            readTiledImage(t, image, typeCode);
         } else {
            var buffer = new byte[bytesPerRow];
            for (int row = 0; row < size.Height; row++) {
               t.ReadScanline(buffer, row);
               Buffer.BlockCopy(buffer, 0, image, bytesPerRow * row, bytesPerRow);
            }
         }
         extent = readExtent(t, size);
         // A missing or whitespace-only description is returned as an empty string.
         return !String.IsNullOrWhiteSpace(t.ImageDescription) ? t.ImageDescription : String.Empty;
      }

      private static RectangleD readExtent(Tiff t, Size size) {
         // An extent is produced only when the unit tag is present and equals 3, the TIFF
         // centimeter unit that extentToSpatialReference writes; any other unit, including the
         // default's NONE, yields RectangleD.Empty.
         if (t.HasFieldUInt16(LibTIFF.TiffTag.RESOLUTIONUNIT) && t.GetFieldAsUInt16(LibTIFF.TiffTag.RESOLUTIONUNIT) == 3) {
            float convert = 10000;
            // Positions are scaled up by 10000 and the pixel size is 10000 over the resolution,
            // multiplied by the pixel counts to give the full extent size.
            return new RectangleD(
               new PointD(convert * t.GetFieldAsSingle(LibTIFF.TiffTag.XPOSITION), convert * t.GetFieldAsSingle(LibTIFF.TiffTag.YPOSITION)),
               new SizeD(convert / t.GetFieldAsSingle(LibTIFF.TiffTag.XRESOLUTION), convert / t.GetFieldAsSingle(LibTIFF.TiffTag.YRESOLUTION)) * size);
         }
         return RectangleD.Empty;
      }

      /// <summary> Read one tiled TIFF image.</summary>
      private static void readTiledImage<T>(Tiff t, T[,] image, TypeCode typeCode) {
         // Tiles are numbered in row-major order, matching the nested loops, with the counter
         // advancing once per tile.
         int tileNo = 0;
         var tileSize = new Size(t.TileWidth, t.TileLength);
         int bytesPerPixel = getBitsPerPixel(typeCode) / 8;
         // A zero step would keep the loops below from advancing, so zero or negative tile
         // dimensions are rejected first.
         if (tileSize.Width <= 0 || tileSize.Height <= 0) {
            throw new System.IO.InvalidDataException(string.Format(
               "Tile size is not valid: {0} x {1}", tileSize.Width, tileSize.Height));
         }

         // Allocate buffer size for reading one tile
         int tileBytes;
         try {
            // Example: a 256 by 256 ushort tile needs 256 * 256 * 2 = 131072 bytes; a product
            // beyond the int range is reported as InvalidDataException.
            tileBytes = checked(tileSize.Height * tileSize.Width * bytesPerPixel);
         } catch (OverflowException) {
            throw new System.IO.InvalidDataException(string.Format(
               "Tile size is too large: {0} x {1}", tileSize.Width, tileSize.Height));
         }
         byte[] buffer = new byte[tileBytes];
         byte[,] byteImage = null;
         ushort[,] ushortImage = null;
         float[,] singleImage = null;

         // i and j are the top-left pixel of the current tile, and each starts inside the image,
         // so tiles on the right and bottom edges are still visited.
         for (int i = 0; i < t.ImageLength; i += tileSize.Height) {             // Step by row      ( i = y )
            for (int j = 0; j < t.ImageWidth; j += tileSize.Width) {            // Step by column   ( j = x )
               // Each tile is read one by one
               t.ReadEncodedTile(tileNo++, buffer, buffer.Length);

               switch (typeCode) {
               case TypeCode.Byte:
                  var imageByte = image as byte[,];
                  // The typed tile is allocated on first use and reused for every later tile.
                  if (byteImage == null) {
                     byteImage = new byte[tileSize.Height, tileSize.Width];
                  }
                  // copy buffer into typed local image
                  Buffer.BlockCopy(buffer, 0, byteImage, 0, buffer.Length);
                  // Insert local typed image into source image at position (j = x, i = y)
                  Insert.Region(ref imageByte, byteImage, new Point(j, i));
                  break;
               case TypeCode.UInt16:
                  var imageUShort = image as ushort[,];
                  if (ushortImage == null) {
                     ushortImage = new ushort[tileSize.Height, tileSize.Width];
                  }
                  // copy buffer into typed local image
                  Buffer.BlockCopy(buffer, 0, ushortImage, 0, buffer.Length);
                  // Insert local typed image into source image at position (j = x, i = y)
                  Insert.Region(ref imageUShort, ushortImage, new Point(j, i));
                  break;
               case TypeCode.Single:
                  var imageSingle = image as float[,];
                  if (singleImage == null) {
                     singleImage = new float[tileSize.Height, tileSize.Width];
                  }
                  // copy buffer into typed local image
                  Buffer.BlockCopy(buffer, 0, singleImage, 0, buffer.Length);
                  // Insert local typed image into source image at position (j = x, i = y)
                  Insert.Region(ref imageSingle, singleImage, new Point(j, i));
                  break;
               // uint has a bit depth in getBitsPerPixel but no case here, so a tiled uint image
               // throws at its first tile.
               default:
                  throw EnumUtils.UnrecognizedException(typeCode, "typeCode");
               }
            }
         }
      }

      /// <summary> Read a single RGB image or layer of a stacked image.</summary>
      private static string readRgbImage<T>(Tiff t, out T[,,] image, out RectangleD extent) {
         var typeCode = Type.GetTypeCode(typeof(T));
         var bitsPerPixel = getBitsPerPixel(typeCode);
         // Float is rejected before any tag is checked.
         if (typeCode == TypeCode.Single) {
            throw new ArgumentException("float32 RGB image is not supported.");
         }
         // Passing false makes getTagsGeneral refuse tiled files, so only scanline data reaches
         // the loop below.
         getTagsGeneral(t, bitsPerPixel, 3, typeCode, false);

         Size size = new Size(t.ImageWidth, t.ImageLength);
         int bytesPerRow = getBytesPerRow(size, 3, bitsPerPixel);
         // Channels are the innermost dimension, so each row's bytes match one interleaved RGB
         // scanline.
         image = new T[size.Height, size.Width, 3];
         var buffer = new byte[bytesPerRow];
         for (int row = 0; row < size.Height; row++) {
            t.ReadScanline(buffer, row);
            Buffer.BlockCopy(buffer, 0, image, bytesPerRow * row, bytesPerRow);
         }

         extent = readExtent(t, size);
         return !String.IsNullOrWhiteSpace(t.ImageDescription) ? t.ImageDescription : String.Empty;
      }

      /// <summary> Number of bytes in one row of an image read from a file.</summary>
      private static int getBytesPerRow(Size size, int layers, int bitsPerPixel) {
         // Negative dimensions are rejected, while zero is allowed and gives a row of zero bytes.
         if (size.Width < 0 || size.Height < 0) {
            throw new System.IO.InvalidDataException(string.Format(
               "Image size is not valid: {0} x {1}", size.Width, size.Height));
         }
         try {
            // The product is checked before dividing by 8; for example 1000 columns, 3 layers and
            // 16 bits give 48000 / 8 = 6000 bytes.
            return checked(layers * size.Width * bitsPerPixel) / 8;
         } catch (OverflowException) {
            throw new System.IO.InvalidDataException(string.Format(
               "Image size is too large: {0} x {1}", size.Width, size.Height));
         }
      }
      #endregion

      #region CheckTags
      /// <summary> Tags included in every Tiff image.
      /// technically, layers could be inferred from the data, but it's safer to use t to avoid
      /// reinterpreting memory.</summary>
      private static void getTagsGeneral(Tiff t, int bitsPerSample, int layers, TypeCode typeCode, bool allowTiled) {
         // The expected photometric follows the writer's rule: RGB for three layers, grayscale
         // otherwise.
         LibTIFF.PhotometricType photometic = layers == 3 ? LibTIFF.PhotometricType.RGB : LibTIFF.PhotometricType.MINISBLACK;
         if (t.BitsPerSample != bitsPerSample) {
            throw new System.IO.InvalidDataException(string.Format(
               "Bits per sample is not what Mango expects: {0} vs {1}", t.BitsPerSample, bitsPerSample));
         }
         // Samples per pixel is compared only when the tag exists, so a file without it passes
         // this check.
         if (t.HasFieldUInt16(LibTIFF.TiffTag.SAMPLESPERPIXEL) && t.SamplesPerPixel != layers) {
            throw new System.IO.InvalidDataException(string.Format(
               "Samples per pixel is not what Mango expects: {0} vs {1}", t.SamplesPerPixel, layers));
         }
         if (t.Photometric != photometic) {
            throw new System.IO.InvalidDataException(string.Format(
               "Photometric is not what Mango expects: {0} vs {1}", t.Photometric.ToPresentationString(), photometic.ToPresentationString()));
         }
         if (t.PlanarConfig != LibTIFF.PlanarConfigType.CONTIG) {
            throw new System.IO.InvalidDataException(string.Format(
               "Planar config is not what Mango expects: {0} vs {1}", t.PlanarConfig.ToPresentationString(), LibTIFF.PlanarConfigType.CONTIG.ToPresentationString()));
         }

         // determine expected formats
         if (t.HasFieldUInt16(LibTIFF.TiffTag.SAMPLEFORMAT)) {
            // The sample format is compared only when the tag is present; files without it pass
            // for any T with the right bit depth.
            LibTIFF.SampleFormatType sampleFormat = typeCode == TypeCode.Single
               ? LibTIFF.SampleFormatType.IEEEFP
               : LibTIFF.SampleFormatType.UINT;
            if (t.SampleFormat != sampleFormat) {
               throw new System.IO.InvalidDataException(string.Format(
                  "Sample format is not what Mango expects: {0} vs {1}", t.SampleFormat.ToPresentationString(), sampleFormat.ToPresentationString()));
            }
         }

         // readRgbImage passes false, so tiled files are refused there, while readImage allows
         // them.
         if (!allowTiled && t.IsTiled) {
            throw new System.IO.InvalidDataException("Only tiled layout is supported for stacked images.");
         }
      }
      #endregion

      /// <summary> Bits per pixel.</summary>
      private static int getBitsPerPixel(TypeCode typeCode) {
         // The bit counts equal the element sizes, which the byte-level block copies depend on;
         // Int16 and Int32 are listed but fall through to the default and throw like every other
         // type.
         switch (typeCode) {
         case TypeCode.Byte:
            return 8;
         case TypeCode.UInt16:
            return 16;
         case TypeCode.UInt32:
            return 32;
         case TypeCode.Single:
            return 32;
         case TypeCode.Int16:
         case TypeCode.Int32:
         default:
            throw EnumUtils.UnrecognizedException(typeCode, "typeCode");
         }
      }

      /// <summary> Translate data so that markup in Mango matches intent of matching RGB planes.</summary>
      private static T[,,] swapRedAndBlue_Equals<T>(T[,,] image, TypeCode typeCode) {
         // Only byte and ushort are handled; in those branches T is that element type, so the cast
         // back to T[,,] succeeds, and float or any other type throws.
         switch (typeCode) {
         case TypeCode.Byte:
            var imageByte = image as byte[,,];
            General.SwapRedAndBlue(ref imageByte, imageByte);
            return imageByte as T[,,];
         case TypeCode.UInt16:
            var imageUShort = image as ushort[,,];
            General.SwapRedAndBlue(ref imageUShort, imageUShort);
            return imageUShort as T[,,];
         case TypeCode.Single:
         default:
            throw EnumUtils.UnrecognizedException(typeCode, "typeCode");
         }
      }
      #endregion
   }
}
