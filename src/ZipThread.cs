/*
 * Zips a folder into a file, or unzips a file into a folder, on a background thread with progress
 * and cancellation. A caller sets the path, password and level fields, then calls DoZipAsync or
 * DoUnzipAsync. These check the input, mark Status busy and start a worker that walks the folder
 * or the archive entry by entry. CurCount and TotalCount change through Interlocked so Progress
 * can be polled from another thread. Each run ends in a finally block that closes streams, resets
 * the counts and Status, then calls OnFinish on the worker thread; CheckFinished is a coroutine
 * that waits for Idle instead.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Only one job runs at a time: both start methods throw unless Status is Idle.
/// </summary>
public class ZipThread : System.IDisposable {
	
	/// <summary>
	/// 压缩文件夹
	/// </summary>
	public string UnZipDirectory;
	
	/// <summary>
	/// 压缩文件
	/// </summary>
	public string ZipFilePath;

	/// <summary>
	/// 压缩密码
	/// </summary>
	public string Password;

	/// <summary>
	/// 压缩率 0-9
	/// </summary>
	public int Level;
	
	/// <summary>
	/// 当前个数
	/// </summary>
	public long CurCount;
	
	/// <summary>
	/// 总个数
	/// </summary>
	public long TotalCount;
	
	/// <summary>
	/// 压缩结束回调
	/// </summary>
	public System.Action<bool> OnFinish;
	 
	/// <summary>
	/// 文件压缩流
	/// </summary>
	private volatile ZipOutputStream os;
	
	/// <summary>
	/// 读取压缩文件
	/// </summary>
	private volatile ZipFile zip;
	
	/// <summary>
	/// 文件读取 Stream
	/// </summary>
	private volatile FileStream read;
	
	/// <summary>
	/// 文件写入 Stream
	/// </summary>
	private volatile FileStream write;
	
	/// <summary>
	/// 项目 Stream
	/// </summary>
	private volatile Stream fs;
	
	/// <summary>
	/// 当前线程
	/// </summary>
	private Thread curThread;

	/// <summary>
	/// Set by Stop: the worker ends its job before its next entry
	/// </summary>
	private volatile bool stopping;

	/// <summary>
	/// 用于说明是否已经调用过 Dispose
	/// </summary>
	private bool disposed = false;

	/// <summary>
	/// 释放对象 释放资源
	/// </summary>
	public void Dispose()
	{
		if(disposed) return;
		
	    Stop();
	    System.GC.SuppressFinalize(this);
	    disposed = true;
	}

	/// <summary>
	/// 析构函数
	/// </summary>
    ~ZipThread()
    {
        Dispose();
    }
	
	/// <summary>
	/// 异步压缩
	/// </summary>
	public void DoZipAsync() {
		if(Status != ZipThreadStatus.Idle)
			throw new ZipThreadException(){ Desc = string.Format("Status Error On Zip : {0}", Status)};
		
		if(string.IsNullOrEmpty(UnZipDirectory)) 
			throw new ZipThreadException(){ Desc = string.Format("UnZipDirectory Path Error On Zip : {0}", UnZipDirectory)};
		
		if(string.IsNullOrEmpty(ZipFilePath))
			throw new ZipThreadException(){ Desc = string.Format("ZipFilePath Path Error On Zip : {0}", UnZipDirectory)};
		
		if(!Directory.Exists(UnZipDirectory)) 
			throw new ZipThreadException(){ Desc = string.Format("UnZipDirectory Path Not Exist On Zip : {0}", UnZipDirectory)};
		
		// Status is set before the thread starts, so a second call while the job runs fails the
		// check above.
		Status = ZipThreadStatus.DoingZip;
		
		curThread = new Thread(() => {
			bool IsSuccess = false;
		
			try {
				if(File.Exists(ZipFilePath)) File.Delete(ZipFilePath);
				
				write = File.Create(ZipFilePath);
				os = new ZipOutputStream(write);

				os.SetLevel(Level);
				if(!string.IsNullOrEmpty(Password)){
					os.Password = Password;
				}
				
				// The total is fixed before any entry is written, so Progress has a denominator
				// from the start.
				Interlocked.Exchange(ref TotalCount, CollectTotalCount(UnZipDirectory));
				Interlocked.Exchange(ref CurCount, 0);
				
				DoZip(UnZipDirectory, UnZipDirectory);
				
				// A run ended by Stop counts as failed, so the finally block below deletes its
				// partial archive.
				IsSuccess = !stopping;
			}
			catch(System.Exception e) {
				CloseStreams();
				
				Interlocked.Exchange(ref TotalCount, 0);
				Interlocked.Exchange(ref CurCount, 0);
				Status = ZipThreadStatus.Idle;
				
				// The finally block still runs after this throw, deleting the partial file and
				// calling OnFinish(false).
				throw new ZipThreadException(){ Source = e.Source, Desc = e.Message };
			}
			finally {
				// Runs on success, failure and stop alike; CloseStreams does nothing for streams
				// the catch already released.
				CloseStreams();
				
				if(!IsSuccess) File.Delete(ZipFilePath);
				
				Interlocked.Exchange(ref TotalCount, 0);
				Interlocked.Exchange(ref CurCount, 0);
				Status = ZipThreadStatus.Idle;
				
				// OnFinish is called on the worker thread, not on Unity's main thread.
				if(null != OnFinish) OnFinish(IsSuccess);
			}
		});
		
		curThread.Start();
	}
	
	//递归计算总数
	private int CollectTotalCount(string CurDirectory) {
		string[] curFiles = Directory.GetFiles(CurDirectory);
		
		int result = curFiles.Length;
		
		string[] curDirs = Directory.GetDirectories(CurDirectory);
		
		int total = 0;
		
		foreach(var curDir in curDirs) {
			total += CollectTotalCount(curDir);
		}
		
		// An empty folder counts 1 because DoZip writes one entry for it. Example: a root holding
		// a.txt and an empty folder e counts 1 + 1 = 2, matching the entries a.txt and e/.
		int TotalFileSize = Mathf.Max(1, result + total);
		
		return TotalFileSize;
	}
	
	//压缩过程
	private void DoZip(string CurDirectory, string RootDirectory) {
		//获得当前目录下的文件
		string[] CurFiles = Directory.GetFiles(CurDirectory);
		
		int FileContCounter = 0;
		
		FileContCounter += CurFiles.Length;
		
		#region 写入列表文件
		foreach (string curFile in CurFiles) {
			// Checked before each file, so Stop takes effect at the next entry and never in the
			// middle of one.
			if(stopping) return;
			// Locking os keeps CloseStreams from closing the stream while an entry is being
			// written.
			lock(os) {
				try {
					read = File.OpenRead(curFile);
					
					byte[] Result = new byte[read.Length];
					
					read.Read(Result, 0, Result.Length);
					
					// The entry name is the path relative to the root: root D:\in and file
					// D:\in\x.png give x.png.
					string Name = curFile.Replace(RootDirectory, string.Empty).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
					
					ZipEntry Entry = new ZipEntry(Name);
					
					Entry.DateTime = System.DateTime.Now;
					
					Entry.Size = read.Length;
					
					read.Close();
					
					os.PutNextEntry(Entry);			
					
					os.Write(Result, 0, Result.Length);
					
					Interlocked.Increment(ref CurCount);
				}
				catch(System.Exception e) {
					// The stream is closed here and the exception goes on to the worker's catch,
					// which resets the job.
					os.Close();
					os.Dispose();
					
					read.Close();
					read.Dispose();
					
					throw e;
				}
			}
		}
		#endregion
		
		//获得下一层的文件夹
		string[] CurDirs = Directory.GetDirectories(CurDirectory);
		
		foreach (string curDir in CurDirs) {
			DoZip(curDir, RootDirectory);
		}
		
		FileContCounter += CurDirs.Length;
		
		// Files plus subfolders; 0 means an empty folder, which gets its own entry so it survives
		// a round trip.
		if(FileContCounter == 0)
		{
			lock(os) {
				try {
					// Example: root "C:\src" and empty folder "C:\src\e" give the entry "e/".
					string Name = CurDirectory.Replace(RootDirectory, string.Empty).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)+"/";
					
					ZipEntry Entry = new ZipEntry(Name);
					
					Entry.DateTime = System.DateTime.Now;
					
					Entry.Size = 0;
					
					os.PutNextEntry(Entry);	
					
					Interlocked.Increment(ref CurCount);
				}
				catch(System.Exception e) {
					os.Close();
					os.Dispose();
					
					throw e;
				}
			}
		}
	}

	/// <summary>
	/// 开始异步解压
	/// </summary>
	public bool DoUnzipAsync() {
		if(Status != ZipThreadStatus.Idle)
			throw new ZipThreadException(){ Desc = string.Format("Status Error On Unzip : {0}", Status)};
		
		
		if(string.IsNullOrEmpty(UnZipDirectory)) 
			throw new ZipThreadException(){ Desc = string.Format("UnZipDirectory Path Error On Unzip : {0}", UnZipDirectory)};
		
		if(string.IsNullOrEmpty(ZipFilePath))
			throw new ZipThreadException(){ Desc = string.Format("ZipFilePath Path Error On Unzip : {0}", UnZipDirectory)};
		
		if(!File.Exists(ZipFilePath))
			throw new ZipThreadException(){ Desc = string.Format("ZipFilePath File Not Exist On Unzip : {0}", ZipFilePath)};

		Status = ZipThreadStatus.DoingUnzip;

		curThread = new Thread(() => {
			bool IsSuccess = false;
			
			try {
				// The target folder is passed to FileUtil.DeleteDir, then created again so it
				// exists before any entry is written.
				FileUtil.DeleteDir(UnZipDirectory);
				Directory.CreateDirectory(UnZipDirectory);
				
				read = File.OpenRead(ZipFilePath);
				
				zip = new ZipFile(read);

				if(!string.IsNullOrEmpty(Password)){
					zip.Password =Password;
				}
				
				// The total is the archive's entry count, directories included; skipped entries
				// still advance CurCount so it can reach this total.
				Interlocked.Exchange(ref TotalCount, zip.Count);
				Interlocked.Exchange(ref CurCount, 0);

				DoUnzip(UnZipDirectory);
				
				IsSuccess = !stopping;
			}
			catch(System.Exception e) {
				CloseStreams();
				
				Interlocked.Exchange(ref TotalCount, 0);
				Interlocked.Exchange(ref CurCount, 0);
				Status = ZipThreadStatus.Idle;

				if(null != zip) zip.Close();
				
				zip = null;
				
				throw new ZipThreadException(){ Source = e.Source };
			}
			finally {
				CloseStreams();
				
				Interlocked.Exchange(ref TotalCount, 0);
				Interlocked.Exchange(ref CurCount, 0);
				Status = ZipThreadStatus.Idle;
				
				if(null != zip) zip.Close();
				
				zip = null;
				
				if(null != OnFinish) OnFinish(IsSuccess);
			}
		});
	
		curThread.Start();
		
		return true;
	}
	
	//解压过程
	private void DoUnzip(string RootDirectory) {
		ZipEntry Entry;
		
		// Stop is seen only between entries; an entry already being copied finishes first.
		for(int i = 0; i < zip.Count && !stopping; ++i) {
			Entry = zip[i];

			string FileName = Path.Combine(RootDirectory, Entry.Name);

			// Entries whose names resolve outside RootDirectory, such as ../x.txt, are skipped but
			// still counted for progress.
			if(!IsInsideDirectory(RootDirectory, FileName)) {
				Interlocked.Increment(ref CurCount);
				continue;
			}

			if(Entry.IsDirectory) {
				Directory.CreateDirectory(FileName);
			}
			else {		
				// fs and write live in fields so CloseStreams can release them if the job ends
				// with an exception mid-copy.
				fs = zip.GetInputStream(Entry);

				string DirectoryName = Path.GetDirectoryName(FileName);
				
				if (!Directory.Exists(DirectoryName)) 
				{
					Directory.CreateDirectory(DirectoryName);
				}

				write = File.Create(FileName);
				
				// Copies in 2048-byte chunks until Read returns 0 at the end of the entry.
				int size = 2048;
				byte[] data = new byte[size];
				while (true)
				{
				    size = fs.Read(data, 0, data.Length);
				    if (size > 0)
				    {
				        write.Write(data, 0, size);
				    }
				    else
				    {
				        break;
				    }
				}

				write.Close();
				write.Dispose();

				fs.Close();
				fs.Dispose();
			}
			
			Interlocked.Increment(ref CurCount);
		}
	}
	
	private static bool IsInsideDirectory(string RootPath, string TargetPath) {
		// A separator is appended to both paths so that C:\out does not accept C:\output\x, while
		// the root itself passes; GetFullPath resolves .. before the case-insensitive compare.
		string Root = Path.GetFullPath(RootPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		string Target = Path.GetFullPath(TargetPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		return Target.StartsWith(Root, System.StringComparison.OrdinalIgnoreCase);
	}
	
	/// <summary>
	/// 获取当前状态
	/// </summary>
	/// <returns></returns>
	public bool IsRunning()
	{
		return Status != ZipThreadStatus.Idle;
	}
	
	/// <summary>
	/// 获取当前进度
	/// </summary>
	/// <returns></returns>
	public float Progress()
	{
		// Idle reports 1, so a finished or never-started job reads as complete; example: 3 of 12
		// entries gives 0.25.
		if(Status == ZipThreadStatus.Idle) 
			return 1;
		
		if(TotalCount == 0) 
			return 0;
		else 
			return (float)CurCount / TotalCount;
	}
	
	/// <summary>
	/// 等待结束后回调
	/// </summary>
	/// <returns></returns>
	public IEnumerator CheckFinished(System.Action cb) {
		// Run with StartCoroutine: it polls once per frame and calls cb on the thread running the
		// coroutine; if Status is already Idle, cb runs on the first step.
		while(Status != ZipThreadStatus.Idle)
		{
			yield return null;
		}
		
		if(cb != null) cb();
	}
	
	/// <summary>
	/// 停止压缩过程
	/// </summary>
	public void Stop() {
		// A thread cannot join itself, so when Stop is called from the worker, for example inside
		// OnFinish, it skips the wait and only resets state.
		if(curThread!=null && curThread.IsAlive && curThread != Thread.CurrentThread)
		{
			// The worker ends its job before its next entry, and its finally block then calls
			// OnFinish(false); Stop returns once it has.
			stopping = true;
			curThread.Join();
			stopping = false;
		}
		
		CloseStreams();
	
		TotalCount = CurCount = 0;
		Status = ZipThreadStatus.Idle;
	}
	
	/// <summary>
	/// Each stream is locked, closed and set to null, so a second call does nothing; this runs from
	/// the catch, the finally and Stop.
	/// </summary>
	private void CloseStreams() {
		if(os != null) {
			lock(os) {	
				os.Close();
				os.Dispose();
				os = null; 		
			}
		}
		
		if(read != null) {
			lock(read) {
				read.Close();
				read.Dispose();
				read = null; 		
			}
		}
		
		if(write != null) {
			lock(write) {	
				write.Close();
				write.Dispose();
				write = null; 		
			}
		}
		
		if(fs != null) {
			lock(fs) {
				fs.Close();
				fs.Dispose();
				fs = null; 	
			}
		}
	}
	
	/// <summary>
	/// 当前工作状态
	/// </summary>
	public ZipThreadStatus Status = ZipThreadStatus.Idle;
	
		
	public class ZipThreadException : System.Exception {
		public string Desc;
		
		public override string Message { 
			get { 
				return string.Format("{0}\n{1}", Desc, base.Message ); 
			} 
		}
	}
}
