/*
 * Keeps named binary blobs in one append-only resource file under the save path, with a separate
 * converted index file that maps each name to an offset and size. setup opens the resource stream
 * and loads the index; parse, parseParallel and the add methods append bytes at the stream's end
 * and record entries; flush writes the index file; load reads entries back and reverts them. The
 * stream resources_ and the Index indices_ are shared by every method, and most public methods
 * call setup lazily while indices_ is null. gc rewrites the file with only the bytes the index
 * still names, dropping bytes left behind when a name was added again.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using game.common;
using UnityEngine;

namespace game.save
{
public class ExternalResources : ISingleton<ExternalResources>
{
	private const string kIndexFileName = "res/ei";
	private const string kFileName      = "res/e";

	public ExternalResources() {
	}

	~ExternalResources() {
		this.dispose();
	}

	/// <summary>
	/// Closes the stream and clears the field. A failure is reported through SaveSystem.error, and
	/// the field is still cleared, so a later setup can reopen the file.
	/// </summary>
	private void dispose() {
		if (resources_ != null) {
			try {
				resources_.Dispose();
			}
			catch (Exception) {
				SaveSystem.error();
			}
			
			resources_ = null;
		}
	}


	/// <summary>
	/// Can be called again at any time, because it disposes any open stream first. When
	/// SaveSystem.isError is set, nothing is opened and indices_ keeps whatever it held before,
	/// which may be null.
	/// </summary>
	public void setup() {
		this.dispose();

		if (!SaveSystem.isError) {
			// The res directory is created on first use and marked through SaveSystem.setNoBackup.
			if (!Directory.Exists(SaveSystem.getPath() + "res")) {
				Directory.CreateDirectory(SaveSystem.getPath() + "res");
				SaveSystem.setNoBackup(SaveSystem.getPath() + "res");
			}

			var path = SaveSystem.getPath() + kFileName;
	
			// OpenOrCreate keeps existing contents, so entries already named by the index stay
			// readable at their stored offsets.
			resources_ = new FileStream(path, FileMode.OpenOrCreate);
	
			path = SaveSystem.getPath() + kIndexFileName;
			
			if (File.Exists(path)) {
				indices_ = Index.build(File.ReadAllBytes(path));
			}
			else {
				indices_ = Index.empty;
			}
		}
	}

	/// <summary>
	/// FileMode.Create truncates the resource file to zero length, and the index is cleared in
	/// memory only; the index file on disk changes at the next flush or gc.
	/// </summary>
	public void remove() {
		this.dispose();

		var path = SaveSystem.getPath() + kFileName;

		try {
			resources_ = new FileStream(path, FileMode.Create);
		}
		catch {
			SaveSystem.error();
		}

		indices_ = Index.empty;
	}


	/// <summary>
	/// Copies every entry the index names into a temp file, back to back from offset 0, in
	/// dictionary order. For entries of 10 and 4 bytes the new offsets are 0 and 10. Bytes move in
	/// their stored form with readRaw, so no revert or convert happens.
	/// </summary>
	public void gc() {
		var path  = SaveSystem.getPath() + kFileName;
		var work  = SaveSystem.getPath() + "res/et"; // temp.

		using (var output = new FileStream(work, FileMode.OpenOrCreate)) {
			var indices = Index.empty;
			var offset  = 0;
			foreach (var pair in indices_.list) {
				var data = indices_.readRaw(resources_, pair.Value);
				indices.add(pair.Key, offset, data.Length);
				offset += data.Length;

				output.Write(data, 0, data.Length);
			}

			// The new index describes the temp file, so it has to be in place before the temp file
			// is copied over the resource file.
			indices_ = indices;
		}
		
		try {
			resources_.Close();
		}
		catch (Exception) {
			SaveSystem.error();
		}

		try {
			File.Copy(work, path, true);

			// The old stream was closed above, so the stream is reopened on the compacted file
			// before any later read or append.
			resources_ = new FileStream(path, FileMode.OpenOrCreate);

			// The index file is rewritten to match the compacted offsets.
			using (var output = new FileStream(SaveSystem.getPath() + kIndexFileName, FileMode.Create)) {
				indices_.store(output);
			}
		}
		catch (Exception) {
			SaveSystem.error();
		}
	}


	/// <summary>
	/// Input layout: an 8-byte value that, XORed with the constant, gives the header length; then
	/// the converted header; then the payload. Header offsets are relative to the payload, so with
	/// headerSize 40 and offset 100 copying starts at byte 148. Entries are appended without
	/// conversion, leaving them in the form load reverts.
	/// </summary>
	public void parse(byte[] data, bool isFlush = true) {
		if (indices_ == null) {
			this.setup();
		}

		int count, headerSize;
		using (var memory = new MemoryStream(data)) {
			using (var reader = new System.IO.BinaryReader(memory)) {
				var keyLong = reader.ReadInt64();
				headerSize  = (int)(keyLong ^ 3476955617879433504L);
			}
		}

        game.util.BinaryConverter converter = new game.util.BinaryConverter();
        converter.setEnvironment(null, null);

        var header = new byte[headerSize];
		Array.Copy(data, 8, header, 0, headerSize);

		header = converter.revert(header);

		var isAdd = false;
		using (var input = new MemoryStream(header))
		using (var reader = new BinaryReader(input)) {
			count = reader.ReadInt32();
			// The bound is inclusive, so this reads count + 1 entries.
			for (var i = 0; i <= count; ++i) {
				var length = reader.ReadByte();
				var name   = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(length));
				var offset = reader.ReadInt32();
				var size   = reader.ReadInt32();

				addRaw(name, data, headerSize + 8 + offset, size);
				isAdd = true;
			}
		}
		
		// The index file is written only when the caller asks and at least one entry was appended.
		if (isFlush && isAdd) {
			this.flush();
		}
	}

	/// <summary>
	/// Carries the reverted header from beginToParseParallel to parseParallel. current holds the
	/// number of the entry being added, so a caller can show progress against count.
	/// </summary>
	public class ParallelContext
	{
		public readonly byte[] data;
		public readonly byte[] header;
		public readonly int    count;
		public readonly int    headerSize;

		public ParallelContext(byte[] data, byte[] header, int headerSize, int fileCount) {
			this.data       = data;
			this.header     = header;
			this.headerSize = headerSize;
			this.count      = fileCount;
		}

		public int current { get; set; }
	}

	/// <summary>
	/// Decodes the header the same way parse does but reads only the entry count, and returns it
	/// with the reverted header so parseParallel does not convert it again.
	/// </summary>
	public ParallelContext beginToParseParallel(byte[] data) {
		if (indices_ == null) {
			this.setup();
		}

		int headerSize, count;
		using (var memory = new MemoryStream(data)) {
			using (var reader = new System.IO.BinaryReader(memory)) {
				var keyLong = reader.ReadInt64();
				headerSize  = (int)(keyLong ^ 3476955617879433504L);
			}
		}
		
        game.util.BinaryConverter converter = new game.util.BinaryConverter();
        converter.setEnvironment(null, null);

		var header = new byte[headerSize];
		Array.Copy(data, 8, header, 0, headerSize);

		header = converter.revert(header);
		using (var input = new MemoryStream(header))
		using (var reader = new BinaryReader(input)) {
			count = reader.ReadInt32();
		}

		return new ParallelContext(data, header, headerSize, count);
	}


	/// <summary>
	/// Coroutine form of parse: it reads count again from the start of the header, then adds one
	/// entry and waits until the end of the frame before the next.
	/// </summary>
	public IEnumerator parseParallel(ParallelContext context, bool isFlush = true)
	{
		var isAdd    = false;
		var header   = context.header;
		var data     = context.data;
		var headerSize = context.headerSize;

		using (var input = new MemoryStream(header))
		using (var reader = new BinaryReader(input)) {
			var count = reader.ReadInt32();
			for (var i = 0; i <= count; ++i) {
				context.current = i;

				var length = reader.ReadByte();
				var name   = System.Text.Encoding.UTF8.GetString(reader.ReadBytes(length));
				var offset = reader.ReadInt32();
				var size   = reader.ReadInt32();

				addRaw(name, data, headerSize + 8 + offset, size);

				yield return new WaitForEndOfFrame();
				
				isAdd = true;
			}
		}
		
		if (isFlush && isAdd) {
			this.flush();
		}
	}

	/// <summary>
	/// Returns null for an unknown name, otherwise the reverted bytes.
	/// </summary>
	public byte[] load(string name) {
		if (indices_ == null) {
			this.setup();
		}

		return indices_.find(resources_, name);
	}

	private void addRaw(string name, byte[] data) {
		this.addRaw(name, data, 0, data.Length);
	}

	/// <summary>
	/// Appends at the end of the file; the entry's offset is the file length just before the write.
	/// The entry is recorded in the index even after a write error has been reported.
	/// </summary>
	private void addRaw(string name, byte[] data, int offset, int size) {
		if (indices_ == null) {
			this.setup();
		}

		resources_.Seek(0, SeekOrigin.End);
		var location = (int)resources_.Length;
		try {
			resources_.Write(data, offset, size);
		}
		catch (Exception) {
			SaveSystem.error();
		}
		
		indices_.add(name, location, size);
	}

	/// <summary>
	/// The data is converted before storing, so load's revert gives back the original bytes. The
	/// index file is not updated until the next flush.
	/// </summary>
	public void add(string name, byte[] data) {
        game.util.BinaryConverter converter = new game.util.BinaryConverter();
        converter.setEnvironment(null, null);

		data = converter.convert(data);
		this.addRaw(name, data);
	}

	/// <summary>
	/// Input layout per entry: a length byte, the UTF-8 name, an Int32 size, then that many bytes.
	/// A 3-byte name with a 20-byte body takes 1 + 3 + 4 + 20 = 28 bytes of big. Offsets start at
	/// the current file end and advance by the stated size.
	/// </summary>
	public void add(byte[] big) {
		if (indices_ == null) {
			this.setup();
		}

		resources_.Seek(0, SeekOrigin.End);
		var location = (int)resources_.Length;

		var converter = new game.util.BinaryConverter();

		var i = 0;
		while (i < big.Length) {
			var length   = (int)big[i++];
			var name     = System.Text.Encoding.UTF8.GetString(big, i, length); i += length;
			var position = BitConverter.ToInt32(big, i); i += 4;
			// The index stores the raw size, while the bytes written are the converted data. The
			// two agree only when convert keeps the length unchanged.
			indices_.add(name, location, position);

			var data = converter.convert(slice(big, i, position)); i += position;
			try {
				resources_.Write(data, 0, data.Length);
			}
			catch (Exception) {
				SaveSystem.error();

				// The loop stops at the first failed write; the entry for that chunk is already in
				// the index.
				break;
			}
			
			location += position;
		}
		
		this.flush();
	}

	private static byte[] slice(byte[] data, int offset, int size) {
		var result = new byte[size];
		Array.Copy(data, offset, result, 0, size);

		return result;
	}

	/// <summary>
	/// The resource stream is flushed before the index that names its bytes is written.
	/// </summary>
	public void flush() {
		try {
			var path = SaveSystem.getPath() + kIndexFileName;
			resources_.Flush();
			using (var output = new FileStream(path, FileMode.Create)) {
				indices_.store(output);
			}
		}
		catch (Exception) {
			SaveSystem.error();
		}
	}


	/// <summary>
	/// Maps each resource name to its offset and size in the resource file. tail is the furthest
	/// end position seen.
	/// </summary>
	private class Index
	{
		/// <summary>
		/// Absolute byte position and length of one stored entry in the resource file.
		/// </summary>
		public class Pointer
		{
			public int offset;
			public int size;

			public Pointer(Int32 o, Int32 s) {
				this.offset = o;
				this.size   = s;
			}
		}


		private Index() : base() {}
		private Int32 tail_;
		private Dictionary<string, Pointer> offsets_ = new Dictionary<string, Pointer>();

		public Dictionary<string, Pointer> list {
			get { return this.offsets_; }
		}

		public static Index empty {
			get {
				var result = new Index();

				return result;
			}
		}

		/// <summary>
		/// Index file format: each entry is a length byte, a UTF-8 name, an Int32 offset and an
		/// Int32 size, and the whole file is converted. A name that appears twice keeps its last
		/// entry.
		/// </summary>
		public static Index build(byte[] data) {
            game.util.BinaryConverter converter = new game.util.BinaryConverter();
            converter.setEnvironment(null, null);

            data = converter.revert(data);

			var result = new Index();
			var i = 0;
			// Each entry takes 1 + name length + 8 bytes of the reverted data.
			while (i < data.Length) {
				var length   = (int)data[i++];
				var name     = System.Text.Encoding.UTF8.GetString(data, i, length); i += length;
				var offset   = BitConverter.ToInt32(data, i); i += 4;
				var position = BitConverter.ToInt32(data, i); i += 4;

				result.offsets_[name] = new Pointer(offset, position);
				
				if ((offset + position) > result.tail_) {
					result.tail_ = offset + position;
				}
			}

			return result;
		}


		/// <summary>
		/// Names longer than 255 bytes are cut off by the byte cast, which makes the file
		/// unreadable on the next load.
		/// </summary>
		public  void store(FileStream output) {
			// The capacity is only an initial size; the memory stream grows as names are written.
			using (var stream = new MemoryStream(this.offsets_.Count * (8 + 8))) {
				foreach (var pair in offsets_) {
					var nameData = System.Text.Encoding.UTF8.GetBytes(pair.Key);
					stream.WriteByte((byte)nameData.Length);
					stream.Write(nameData, 0, nameData.Length);
					stream.Write(BitConverter.GetBytes(pair.Value.offset), 0, 4);
					stream.Write(BitConverter.GetBytes(pair.Value.size),   0, 4);
				}

                game.util.BinaryConverter       converter = new game.util.BinaryConverter();
                converter.setEnvironment(null, null);

				byte[] data = stream.ToArray();
				data = converter.convert(data);
				try {
					output.Write(data, 0, data.Length);
				}
				catch (Exception) {
					SaveSystem.error();
				}
			}
		}


		public Int32 tail {
			get { return this.tail_; }
		}

		public byte[] find(FileStream file, string name) {
			Pointer  offset;
			if (this.offsets_.TryGetValue(name, out offset)) {
				return this.read(file, offset);
			}

			return null;
		}

		/// <summary>
		/// Reverts the stored bytes; readRaw alone returns them as they sit in the file.
		/// </summary>
		public byte[] read(FileStream file, Pointer offset) {
            game.util.BinaryConverter       converter = new game.util.BinaryConverter();
            converter.setEnvironment(null, null);

            return converter.revert(this.readRaw(file, offset));
		}

		public byte[] readRaw(FileStream file, Pointer offset) {
			var result = new byte[offset.size];
			// Seeks the shared stream to an absolute position, so this moves the position later
			// appends start from unless they seek to the end first.
			file.Seek(offset.offset, SeekOrigin.Begin);
			file.Read(result, 0, offset.size);

			return result;
		}

		/// <summary>
		/// Adding an existing name replaces its pointer; the old bytes stay in the file until gc.
		/// </summary>
		public void add(string name, Int32 offset, Int32 size) {
			var one = new Pointer(offset, size);
			offsets_[name] = one;
			if ((offset + size) > tail_) {
				tail_ = offset + size;
			}
		}
	}
	
	/// <summary>
	/// One stream serves every read and append in this class.
	/// </summary>
	private FileStream resources_;
	private Index      indices_;
}
}
