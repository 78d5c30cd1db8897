// Stand-in for the LibLAS .NET wrapper (not served): a small managed LAS 1.0-1.4 point reader
// with only the members AnPtCloudEngine calls. Points are handed out as handles, as the wrapper does.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace LibLAS
{
    public class LASColor
    {
        public ushort R, G, B;
    }

    public class LASHeader
    {
        internal double[] scale = new double[3], offset = new double[3], min = new double[3];
        internal uint dataOffset;
        internal ushort recordLength;

        public byte DataFormatId { get; internal set; }
        public long PointRecordsCount { get; internal set; }
        public double GetMinX() { return min[0]; }
        public double GetMinY() { return min[1]; }
        public double GetMinZ() { return min[2]; }
        public double GetScaleX() { return scale[0]; }
        public double GetScaleY() { return scale[1]; }
        public double GetScaleZ() { return scale[2]; }
    }

    /// <summary>One point record read from the file; reached through the handle GetNextPoint returns.</summary>
    internal class PointRecord
    {
        public double X, Y, Z;
        public bool Valid;
        public LASColor Color = new LASColor();
    }

    public class LASPoint
    {
        public double X { get; private set; }
        public double Y { get; private set; }
        public double Z { get; private set; }
        public LASColor Color { get; private set; }

        public LASPoint(IntPtr hPoint)
        {
            PointRecord r = (PointRecord)GCHandle.FromIntPtr(hPoint).Target;
            X = r.X; Y = r.Y; Z = r.Z;
            Color = new LASColor { R = r.Color.R, G = r.Color.G, B = r.Color.B };
        }
    }

    public static class NativeLibLAS
    {
        /// <summary>1 when the point's scan angle lies in the range the LAS specification allows, else 0.</summary>
        public static int LASPoint_IsValid(IntPtr hPoint)
        {
            return ((PointRecord)GCHandle.FromIntPtr(hPoint).Target).Valid ? 1 : 0;
        }
    }

    public class LASReader : IDisposable
    {
        private readonly BinaryReader reader;
        private readonly LASHeader header = new LASHeader();
        private readonly PointRecord point = new PointRecord();
        private GCHandle hPoint;
        private long nRead;

        public LASReader(string path)
        {
            reader = new BinaryReader(File.OpenRead(path));
            if (new string(reader.ReadChars(4)) != "LASF")
                throw new InvalidDataException("Not a LAS file: " + path);
            reader.BaseStream.Position = 25;
            byte minor = reader.ReadByte();
            reader.BaseStream.Position = 96;
            header.dataOffset = reader.ReadUInt32();
            reader.ReadUInt32(); // variable length records
            header.DataFormatId = (byte)(reader.ReadByte() & 0x3F);
            header.recordLength = reader.ReadUInt16();
            header.PointRecordsCount = reader.ReadUInt32();
            reader.BaseStream.Position = 131;
            for (int i = 0; i < 3; i++) header.scale[i] = reader.ReadDouble();
            for (int i = 0; i < 3; i++) header.offset[i] = reader.ReadDouble();
            for (int i = 0; i < 3; i++) { reader.ReadDouble(); header.min[i] = reader.ReadDouble(); }
            if (header.PointRecordsCount == 0 && minor >= 4)
            {
                reader.BaseStream.Position = 247;
                header.PointRecordsCount = (long)reader.ReadUInt64();
            }
            hPoint = GCHandle.Alloc(point);
        }

        public LASHeader GetHeader() { return header; }

        /// <summary>Reads the next record into the reader's point and returns its handle; IntPtr.Zero after the last one.</summary>
        public IntPtr GetNextPoint()
        {
            if (nRead >= header.PointRecordsCount)
                return IntPtr.Zero;
            reader.BaseStream.Position = header.dataOffset + nRead * header.recordLength;
            byte[] rec = reader.ReadBytes(header.recordLength);
            if (rec.Length < header.recordLength)
                return IntPtr.Zero;
            nRead++;
            point.X = BitConverter.ToInt32(rec, 0) * header.scale[0] + header.offset[0];
            point.Y = BitConverter.ToInt32(rec, 4) * header.scale[1] + header.offset[1];
            point.Z = BitConverter.ToInt32(rec, 8) * header.scale[2] + header.offset[2];
            byte f = header.DataFormatId;
            // Scan angle rank: -90..90 degrees (formats 0-5), -30000..30000 in 0.006 degree steps (6-10).
            point.Valid = f < 6 ? Math.Abs((int)(sbyte)rec[16]) <= 90 : Math.Abs((int)BitConverter.ToInt16(rec, 18)) <= 30000;
            // Offset of the red/green/blue words in each point format that has colour.
            int nRgb = f == 2 ? 20 : f == 3 || f == 5 ? 28 : f == 7 || f == 8 || f == 10 ? 30 : -1;
            point.Color.R = nRgb < 0 ? (ushort)0 : BitConverter.ToUInt16(rec, nRgb);
            point.Color.G = nRgb < 0 ? (ushort)0 : BitConverter.ToUInt16(rec, nRgb + 2);
            point.Color.B = nRgb < 0 ? (ushort)0 : BitConverter.ToUInt16(rec, nRgb + 4);
            return GCHandle.ToIntPtr(hPoint);
        }

        public void Dispose()
        {
            reader.Dispose();
            if (hPoint.IsAllocated)
                hPoint.Free();
        }
    }
}
