/*
 * Generic fixed-size grid of per-sample values stored in one flat array, row by row along Z:
 * element (x, z) lives at z * SizeX + x, so with SizeX 4, (1, 2) is index 9.
 */
namespace TellaDor.Services.DeformableTerrains
{
    public class SampleData<T>
    {
        public T[] Data
        {
            get { return _data; }
        }

        public int SizeX
        {
            get { return _sizeX; }
        }

        public int SizeZ
        {
            get { return _sizeZ; }
        }

        private T[] _data;
        private int _sizeX;
        private int _sizeZ;

        /// <summary>
        /// Size is fixed here. Every element starts at default(T).
        /// </summary>
        public SampleData(int sizeX, int sizeZ)
        {
            _data = new T[sizeX * sizeZ];
            _sizeX = sizeX;
            _sizeZ = sizeZ;
        }

        public T this[int indexX, int indexZ]
        {
            get
            {
                return _data[indexZ * _sizeX + indexX];
            }
            set
            {
                _data[indexZ * _sizeX + indexX] = value;
            }
        }
    }
}
