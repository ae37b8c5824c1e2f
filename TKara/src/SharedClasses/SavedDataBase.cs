using System;
using System.IO;
using System.Linq;


namespace SharedClasses
{
	/// <summary>
	/// A base class for Saved Data.
	/// </summary>
	public abstract class SavedDataBase
	{
		protected bool hasData;
		private int loadedFileVersion;

		/// <summary>
		/// Override this method and return an integer that increments with each data file version.
		/// </summary>
		/// <value>the file version number</value>
		protected abstract int saveFileVersion{ get; }

		/// <summary>
		/// Override this method to read the saved data.
		/// </summary>
		/// <returns><c>true</c>, if done reading a file with the expected file version number, <c>false</c> if not.</returns>
		/// <param name="reader">Reader.</param>
		protected abstract bool readData(BinaryReader reader);

		/// <summary>
		/// Override this method to write the saved data.
		/// </summary>
		/// <returns><c>true</c>, if it was done writing the data succesfully, <c>false</c> if not.</returns>
		/// <param name="writer">Writer.</param>
		protected abstract bool writeData(BinaryWriter writer);

		/// <summary>
		/// Gets a value indicating whether this instance has data after reading or writing. Read functions should reset this to false at the start.
		/// </summary>
		/// <value><c>true</c> if has data; otherwise, <c>false</c>.</value>
		public bool HasData
		{
			get{ return hasData; }
		}

		/// <summary>
		/// Gets the file version this instance loaded.
		/// </summary>
		/// <value>The file version that was loaded.</value>
		public int LoadedFileVersion
		{
			get{ return loadedFileVersion; }
		}

		/// <summary>
		/// Reads the version number from the data, then calls before_readData and readData.
		/// </summary>
		/// <returns><c>true</c>, if all of the data is as expected, <c>false</c> if not <c>HasData</c> will reflect that.</returns>
		/// <param name="reader">Reader.</param>
		public virtual bool ReadData(BinaryReader reader)
		{
			// Default action
			loadedFileVersion = reader.ReadInt32();
			// The order here is the file layout. A user save stores an Int32 version, then the
			// Int64 from before_writeData, then the readData fields. Reading in any other order
			// shifts every later field.
			before_readData (reader);
			return readData (reader);
		}

		/// <summary>
		/// Does not read the data version number, then calls readData. Use this if the version number is stored elsewhere, like in the filename.
		/// </summary>
		/// <returns><c>true</c>, if data is succesfully read, <c>false</c> otherwise.</returns>
		/// <param name="reader">Reader.</param>
		/// <param name="_loadedFileVersion">The version of this file.</param>
		public virtual bool ReadData(BinaryReader reader, int _loadedFileVersion)
		{
			hasData = false;
			// A negative version means the current saveFileVersion. For example, passing -1 with a
			// saveFileVersion of 5 sets LoadedFileVersion to 5.
			loadedFileVersion = _loadedFileVersion < 0 ? saveFileVersion : _loadedFileVersion;
			// This overload skips before_readData, so the Int64 offline-copy value is not read.
			// Use it only on streams that were written without that prefix.
			return readData (reader);
		}

		/// <summary>
		/// Called before read data. Override this to add new things to a file before the read data functions are called.
		/// </summary>
		/// <param name="reader">Reader.</param>
		protected virtual void before_readData(BinaryReader reader)
		{
			// Default action
		}

		/// <summary>
		/// Writes the version number and data, then before_writeData and writeData. 
		/// </summary>
		/// <returns><c>true</c>, if all data was written to file correctly, <c>false</c> if not. <c>HasData</c> will reflect that.</returns>
		/// <param name="writer">Writer.</param>
		public virtual bool WriteData(BinaryWriter writer)
		{
			// Default action
			hasData = false;
			// The version always comes first, so ReadData(reader) can get it with a single
			// ReadInt32 before any other field.
			writer.Write (saveFileVersion);
			before_writeData (writer);
			return writeData (writer);
		}

		/// <summary>
		/// Called before write data. Override this to add new things to a file before the write data functions are called.
		/// </summary>
		/// <param name="writer">Writer.</param>
		protected virtual void before_writeData(BinaryWriter writer)
		{
			// Default action
		}
	}

	/// <summary>
	/// Base class for data that is stored for users, by default uses for every user.
	/// </summary>
	public abstract class SavedUserDataBase : SavedDataBase
	{
		protected string serviceid;
		private long lastCopiedOfflineData;
		private bool writeFromActiveData;

		/// <summary>
		/// Gets or sets the service id (unique identifier for the user).
		/// </summary>
		/// <value>The service identifier.</value>
		public string ServiceId
		{
			get{ return serviceid; }
			set{ serviceid = value; }
		}

		/// <summary>
		/// Gets or sets the last copied offline data value.
		/// </summary>
		/// <value>The last copied offline data.</value>
		public long LastCopiedOfflineData
		{
			get{ return lastCopiedOfflineData; }
			set{ lastCopiedOfflineData = value; }
		}

		/// <summary>
		/// Gets whether to write the variable lastCopiedOfflineData or the value from active data.
		/// </summary>
		/// <value><c>true</c> if write from active data; otherwise, <c>false</c>.</value>
		public bool WriteFromActiveData{
			get{ return writeFromActiveData; }
		}

		public SavedUserDataBase(string _serviceid, bool _writeFromActiveData)
		{
			serviceid = _serviceid;
			writeFromActiveData = _writeFromActiveData;
		}

		/// <summary>
		/// This writes 8 bytes between the version and the writeData fields. before_readData must
		/// read exactly one Int64 to stay aligned.
		/// </summary>
		protected override void before_writeData (BinaryWriter writer)
		{
			// Write the value from active data or the stored one
			writer.Write (WriteFromActiveData ? GameSettings.Global.SaveManager.LastCopiedOfflineData : lastCopiedOfflineData);
			base.before_writeData (writer);
		}

		protected override void before_readData (BinaryReader reader)
		{
			// Read the value
			lastCopiedOfflineData = reader.ReadInt64 ();
			base.before_readData (reader);
		}

		public override bool ReadData(BinaryReader reader, int _loadedFileVersion)
		{
			return base.ReadData (reader, _loadedFileVersion);
		}
	}

	/// <summary>
	/// Binary writer and reader extensions.
	/// </summary>
	public static class BinaryWriterExtensions
	{
		/// <summary>
		/// Writes a string which is never null.
		/// </summary>
		/// <param name="writer">Writer.</param>
		/// <param name="value">Value.</param>
		public static void WriteAlways(this BinaryWriter writer, string value)
		{
			// BinaryWriter.Write(string) throws on null. Writing an empty string instead means a
			// null reads back as an empty string, not null.
			if (value == null)
				writer.Write ("");
			else
				writer.Write (value);
		}

		/// <summary>
		/// Write the specified writer and value that is a List of integers.
		/// </summary>
		/// <param name="writer">Writer.</param>
		/// <param name="value">Value.</param>
		public static void Write(this BinaryWriter writer, System.Collections.Generic.List<int> value)
		{
			// A null list and an empty list are both written as a count of 0. ReadIntegerList
			// returns an empty list for both, never null.
			if (value == null || !value.Any ()) {
				// Write the count as 0, no other data
				writer.Write (0);
			} else {
				// Write the count, then all integers
				writer.Write (value.Count);
				value.ForEach ((x) => {
					writer.Write (x);
				});
			}
		}

		/// <summary>
		/// Write the specified value, which is a multidimensional array of integers.
		/// </summary>
		/// <param name="writer">Writer.</param>
		/// <param name="value">Value.</param>
		public static void Write(this BinaryWriter writer, int[][] value)
		{
			// A null or empty grid writes two zero counts and reads back as a zero-length array,
			// not null.
			if (value == null || !value.Any ()) {
				// Write counts as 0, no other data
				writer.Write (0);
				writer.Write (0);
			} else {
				// Every row is written with row 0's length. Each row must be at least that long,
				// or indexing throws partway through the write. Values past that length in longer
				// rows are dropped. For example, a 3x4 grid takes 8 header bytes plus 48 data
				// bytes, 56 in total.
				int dim1 = value.Length, dim2 = value [0].Length;

				// Write dims count then other dims
				writer.Write (dim1);
				writer.Write (dim2);

				// Write all the data
				for (int x = 0; x < dim1; ++x) {
					for (int y = 0; y < dim2; ++y) {
						writer.Write (value [x] [y]);
					}
				}
			}
		}

		/// <summary>
		/// Write the specified value, which is a multidimensional array of floats.
		/// </summary>
		/// <param name="writer">Writer.</param>
		/// <param name="value">Value.</param>
		public static void Write(this BinaryWriter writer, float[][] value)
		{
			if (value == null || !value.Any ()) {
				// Write counts as 0, no other data
				writer.Write (0);
				writer.Write (0);
			} else {
				// The same row-length rule as the integer grid applies. Each float takes 4 bytes,
				// so a 3x4 grid is also 56 bytes.
				int dim1 = value.Length, dim2 = value [0].Length;

				// Write dims count then other dims
				writer.Write (dim1);
				writer.Write (dim2);

				// Write all the data
				for (int x = 0; x < dim1; ++x) {
					for (int y = 0; y < dim2; ++y) {
						writer.Write (value [x] [y]);
					}
				}
			}
		}

		/// <summary>
		/// Reads a list of integers.
		/// </summary>
		/// <returns>The integer list.</returns>
		/// <param name="reader">Reader.</param>
		public static System.Collections.Generic.List<int> ReadIntegerList(this BinaryReader reader)
		{
			System.Collections.Generic.List<int> retVal = new System.Collections.Generic.List<int> ();
			int count = reader.ReadInt32 ();
			// A zero or negative count reads no items and returns an empty list.
			for (; count > 0; --count) {
				retVal.Add (reader.ReadInt32 ());
			}
			return retVal;
		}

		/// <summary>
		/// Reads a multidimensional array of integers.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="reader">Reader.</param>
		public static int[][] ReadIntegerMultiArray(this BinaryReader reader)
		{
			// The two dimensions are read before any data, matching the order the writer uses. The
			// grid always comes back rectangular.
			int dim1 = reader.ReadInt32 (), dim2 = reader.ReadInt32 ();
			// A negative dim1 makes the array allocation throw. A dim1 of 0 returns an empty array
			// without using dim2.
			int[][] retVal = new int[dim1][];
			for (int x = 0; x < dim1; ++x) {
				retVal [x] = new int[dim2];
				for (int y = 0; y < dim2; ++y) {
					retVal [x] [y] = reader.ReadInt32 ();
				}
			}
			return retVal;
		}

		/// <summary>
		/// Reads a multidimensional array of floats.
		/// </summary>
		/// <returns>The array.</returns>
		/// <param name="reader">Reader.</param>
		public static float[][] ReadSingleMultiArray(this BinaryReader reader)
		{
			// This reads in the same layout as the float grid writer: two Int32 counts, then dim1
			// times dim2 singles in row order.
			int dim1 = reader.ReadInt32 (), dim2 = reader.ReadInt32 ();
			float[][] retVal = new float[dim1][];
			for (int x = 0; x < dim1; ++x) {
				retVal [x] = new float[dim2];
				for (int y = 0; y < dim2; ++y) {
					retVal [x] [y] = reader.ReadSingle ();
				}
			}
			return retVal;
		}
	}
}
