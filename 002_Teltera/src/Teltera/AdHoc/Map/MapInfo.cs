/*
 * Describes one map: its name, coordinate bounds and projection center, plus a shape table loaded
 * on first access. Shapes reads a gzip-compressed embedded resource made of a 32-bit record count
 * followed by pairs of length-prefixed UTF-8 strings, and stores each pair in a ShapeCollection.
 * ReadFully makes the reads tolerate short stream reads. The read and write lock properties share
 * one ReaderWriterLockSlim.
 */
using Teltera.AdHoc.Toolkits;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Text;
using System.Threading;

namespace Teltera.AdHoc.Map
{
    public class MapInfo
    {
        private ReaderWriterLockSlim locker = new ReaderWriterLockSlim();
        private string name;
        private double maximumX;
        private double maximumY;
        private double minimumX;
        private double minimumY;
        private double projectionCenterX;
        private double projectionCenterY;
        private ShapeCollection shapeCollection;

        public string Name { get { return this.name; } }
        public double MaximumX { get { return this.maximumX; } }
        public double MaximumY { get { return this.maximumY; } }
        public double MinimumX { get { return this.minimumX; } }
        public double MinimumY { get { return this.minimumY; } }
        public double ProjectionCenterX { get { return this.projectionCenterX; } }
        public double ProjectionCenterY { get { return this.projectionCenterY; } }

        /// <summary>
        /// Each access builds a new EntityLocker over the same ReaderWriterLockSlim, passing false
        /// for the read property and true for the write property.
        /// </summary>
        public EntityLocker ShapesReadLock { get { return new EntityLocker(false, this.locker); } }
        public EntityLocker ShapesWriteLock { get { return new EntityLocker(true, this.locker); } }
        /// <summary>
        /// Loads without holding a lock, so concurrent first calls may each parse the resource.
        /// Only the first finished result is stored under lock(this), and every caller returns that
        /// stored instance. A missing resource makes GetManifestResourceStream return null, which
        /// the GZipStream constructor rejects.
        /// </summary>
        public ShapeCollection Shapes
        {
            get
            {
                if (this.shapeCollection != null)
                    return this.shapeCollection;

                var shapeCollection = new ShapeCollection();
                var name = this.Name;
                // The "Europe" map reuses the "World" resource's shapes.
                if (name == "Europe") name = "World";
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("AdHoc.Resources.Map." + name + ".map"))
                {
                    using (GZipStream gZip = new GZipStream(stream, CompressionMode.Decompress, true))
                    {
                        byte[] buffer = new byte[4];
                        byte[] data = new byte[102400];

                        ReadFully(gZip, buffer, 4);
                        // BitConverter reads the count and lengths in the machine's byte order.
                        var count = BitConverter.ToInt32(buffer, 0);
                        var dataSize = 0;
                        string name0;
                        string name1;
                        
                        for (var i = 0; i < count; i++)
                        {
                            ReadFully(gZip, buffer, 4);
                            dataSize = BitConverter.ToInt32(buffer, 0);

                            // Each string must fit the 100 KB buffer, otherwise the load stops
                            // with an exception.
                            if (dataSize > data.Length)
                                throw new Exception("Not enough memory.");

                            ReadFully(gZip, data, dataSize);
                            name0 = Encoding.UTF8.GetString(data, 0, dataSize);

                            ReadFully(gZip, buffer, 4);
                            dataSize = BitConverter.ToInt32(buffer, 0);

                            if (dataSize > data.Length)
                                throw new Exception("Not enough memory.");

                            ReadFully(gZip, data, dataSize);
                            name1 = Encoding.UTF8.GetString(data, 0, dataSize);

                            // The first string of a pair is the key and the second the value. A
                            // repeated key makes Dictionary.Add throw.
                            shapeCollection.Add(name0, name1);
                        }
                    }
                }

                lock (this)
                {
                    if (this.shapeCollection == null)
                        this.shapeCollection = shapeCollection;
                }

                return this.shapeCollection;
            }
        }

        /// <summary>
        /// Repeats Read until count bytes are in the buffer or the stream ends. On an early end it
        /// returns quietly, leaving the remaining bytes from earlier contents.
        /// </summary>
        private static void ReadFully(Stream stream, byte[] buffer, int count)
        {
            var offset = 0;
            while (offset < count)
            {
                var read = stream.Read(buffer, offset, count - offset);
                if (read == 0) break;
                offset += read;
            }
        }

        /// <summary>
        /// Note the argument order: both X bounds come before both Y bounds, then the center.
        /// Shapes starts unloaded.
        /// </summary>
        public MapInfo(string name, double minX, double maxX, double minY, double maxY, double centerX, double centerY)
        {
            this.shapeCollection = null;

            this.name = name;
            this.projectionCenterX = centerX;
            this.projectionCenterY = centerY;
            this.minimumX = minX;
            this.maximumX = maxX;
            this.minimumY = minY;
            this.maximumY = maxY;
        }
    }

    public class MapInfoCollection : Dictionary<string, MapInfo>
    {
        public MapInfoCollection() : base() { }
    }

    /// <summary>
    /// Maps each shape key string to its data string as read from the map resource.
    /// </summary>
    public class ShapeCollection : Dictionary<string, string>
    {
        public ShapeCollection() : base() { }
    }
}
