/*
 * Keeps a zip file open for reading through SharpZipLib and gathers added entries in memory, keyed
 * by their name with backslashes turned into slashes. TryGet looks in the added entries before the
 * file, so an added entry hides a stored one of the same name. Close, or Dispose, writes all added
 * entries in one update and then releases the file; until then nothing added reaches disk.
 */
namespace Cyrotor.IO
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using ICSharpCode.SharpZipLib.Zip;

	/// <summary>
	/// A zip file of named entries (a saved game, a map): read with TryGet, written with Add.
	/// What is added is kept in memory and written when the archive is closed.
	/// </summary>
	public class Archive : IDisposable
	{
		/// <summary>
		/// Keys ignore case, so adding "Map.bin" after "map.bin" replaces the first entry.
		/// </summary>
		private readonly Dictionary<string, Entry> added = new Dictionary<string, Entry>(StringComparer.OrdinalIgnoreCase);

		private ZipFile zipFile;

		private Archive(string fileName, ArchiveMode mode)
		{
			this.FileName = fileName;
			this.Mode = mode;
			// Create deletes an existing file, so zipFile stays null and Close writes a new file;
			// Read and Update open the file, which must then exist.
			if (mode != ArchiveMode.Create || File.Exists(fileName))
			{
				if (mode == ArchiveMode.Create)
				{
					File.Delete(fileName);
				}
				else
				{
					this.zipFile = new ZipFile(File.OpenRead(fileName));
				}
			}
		}

		public string FileName { get; private set; }

		public ArchiveMode Mode { get; private set; }

		public static Archive Open(string fileName, ArchiveMode mode)
		{
			return new Archive(fileName, mode);
		}

		/// <summary>
		/// Adds an entry (or replaces the one of the same name) with the stream's whole content.
		/// </summary>
		public void Add(string entryName, Stream stream, CompressionMethod compressionMethod = CompressionMethod.Deflate)
		{
			if (this.Mode == ArchiveMode.Read)
			{
				throw new InvalidOperationException("The archive is open for reading.");
			}

			MemoryStream memoryStream = new MemoryStream();
			// A seekable stream is copied from its start and then put back where it was; a
			// non-seekable one is copied from where it stands.
			long position = stream.CanSeek ? stream.Position : 0;
			if (stream.CanSeek)
			{
				stream.Seek(0, SeekOrigin.Begin);
			}

			stream.CopyTo(memoryStream);
			if (stream.CanSeek)
			{
				stream.Seek(position, SeekOrigin.Begin);
			}

			this.added[Archive.Normalize(entryName)] = new Entry { Data = memoryStream.ToArray(), CompressionMethod = compressionMethod };
		}

		public bool Contains(string entryName)
		{
			string name = Archive.Normalize(entryName);
			return this.added.ContainsKey(name) || (this.zipFile != null && this.zipFile.GetEntry(name) != null);
		}

		/// <summary>
		/// Gives the content of an entry, as a stream at its start.
		/// </summary>
		public bool TryGet(string entryName, out MemoryStream stream)
		{
			string name = Archive.Normalize(entryName);
			Entry entry;
			if (this.added.TryGetValue(name, out entry))
			{
				// A read-only view of the stored bytes, so the caller cannot alter the entry
				// through it.
				stream = new MemoryStream(entry.Data, false);
				return true;
			}

			if (this.zipFile != null)
			{
				ZipEntry zipEntry = this.zipFile.GetEntry(name);
				if (zipEntry != null)
				{
					stream = new MemoryStream();
					using (Stream input = this.zipFile.GetInputStream(zipEntry))
					{
						input.CopyTo(stream);
					}

					stream.Seek(0, SeekOrigin.Begin);
					return true;
				}
			}

			stream = null;
			return false;
		}

		/// <summary>
		/// Writes what was added (beside the entries already there) and closes the file.
		/// </summary>
		public void Close()
		{
			if (this.Mode != ArchiveMode.Read && this.added.Count > 0)
			{
				if (this.zipFile == null)
				{
					// For a new archive the zip is built on a fresh file stream; IsStreamOwner set
					// to false leaves closing that stream to the using block.
					using (FileStream fileStream = File.Create(this.FileName))
					{
						this.zipFile = ZipFile.Create(fileStream);
						this.zipFile.IsStreamOwner = false;
						this.Commit();
						this.zipFile.Close();
						this.zipFile = null;
					}
				}
				else
				{
					// The handle opened for reading is closed, and the file is reopened by name
					// before the added entries are committed to it.
					this.zipFile.Close();
					this.zipFile = new ZipFile(this.FileName);
					this.Commit();
				}

				// With added cleared and zipFile null, a second Close, such as Dispose after
				// Close, does nothing.
				this.added.Clear();
			}

			if (this.zipFile != null)
			{
				this.zipFile.Close();
				this.zipFile = null;
			}
		}

		public void Dispose()
		{
			this.Close();
		}

		private static string Normalize(string entryName)
		{
			return entryName.Replace('\\', '/');
		}

		private void Commit()
		{
			this.zipFile.BeginUpdate();
			foreach (KeyValuePair<string, Entry> pair in this.added)
			{
				// Any method other than Store is written deflated.
				this.zipFile.Add(new BytesDataSource(pair.Value.Data), pair.Key, (pair.Value.CompressionMethod == CompressionMethod.Store) ? ICSharpCode.SharpZipLib.Zip.CompressionMethod.Stored : ICSharpCode.SharpZipLib.Zip.CompressionMethod.Deflated);
			}

			this.zipFile.CommitUpdate();
		}

		private struct Entry
		{
			public byte[] Data;
			public CompressionMethod CompressionMethod;
		}

		private sealed class BytesDataSource : IStaticDataSource
		{
			private readonly byte[] data;

			public BytesDataSource(byte[] data)
			{
				this.data = data;
			}

			public Stream GetSource()
			{
				// Each call gives a new read-only stream over the same bytes, so the library can
				// read the data more than once.
				return new MemoryStream(this.data, false);
			}
		}
	}
}
