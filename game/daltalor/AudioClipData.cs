/*
 * Holds one audio clip's encoded data, first as a managed byte array and, after warmup, as an
 * unmanaged buffer that sound ports can borrow by pointer. Instances come only from the two static
 * factories: one loads a TextAsset by resource path, the other takes a name and bytes directly.
 * warmup copies the bytes into HGlobal memory and drops the managed array. The finalizer frees
 * that buffer, so the pointer stays valid only while this object lives.
 */
using System;
using UnityEngine;

namespace daltalor
{
	/// <summary>
	/// Audioデータ(SSE,BGM,VOICE)
	/// </summary>
	public class AudioClipData
	{
		//--------------------------------------------------
		
		/// <summary>
		/// 生成
		/// </summary>
		private AudioClipData()
		{ 
			// Both start empty; raw_ stays zero until warmup, and callers use that to tell which
			// form holds the data.
			this.bytes_ = null;
			this.raw_ = IntPtr.Zero;
		}
		
		byte[] bytes_;
		internal byte[] bytes {
			get {return bytes_;}
		}


		
		/// <summary>
		/// デストラクタ
		/// </summary>
		~AudioClipData()
		{
			// Frees only memory allocated by warmup; ports given this pointer mark themselves as
			// borrowers and never free it.
			if(this.raw_ != IntPtr.Zero)
			{
				System.Runtime.InteropServices.Marshal.FreeHGlobal(this.raw_);
				this.raw_ = IntPtr.Zero;
			}
		}
		
		System.IntPtr raw_;
		/// <summary>
		/// マルチスレッドダウンロード時は、ファイル版のみ有効。
		/// </summary>
		internal System.IntPtr raw {
			get {return raw_;}
		}
		
		
		//--------------------------------------------------
		
		/// <summary>
		/// リソースパス
		/// </summary>
		string name_;
		internal string name {
			get {return name_;}
		}

		
		/// <summary>
		/// シーンのリソースから生成
		/// </summary>
		/// <param name="path">パス</param>
		/// <returns>生成</returns>
		public static AudioClipData createFromResource(string path)
		{
			//--------------------------------------------------
			
			AudioClipData result = new AudioClipData();

			//--------------------------------------------------
			
			//生成
			//-------
			
			TextAsset asset = Resources.Load<TextAsset>(path);
			if(asset == null)
			{
				// A missing resource throws with an empty message instead of returning null.
				throw new InvalidOperationException(string.Empty);
			}
			result.name_ = asset.name;
			result.bytes_ = asset.bytes;
			
			//--------------------------------------------------
			
			return result;
		}


		
		/// <summary>
		/// メモリ上から生成
		/// </summary>
		/// <param name="name">名前</param>
		/// <param name="bytes">データ</param>
		/// <returns>生成</returns>
		public static AudioClipData createFromMemory( string name, byte[] bytes )
		{
			return new AudioClipData
	        {
	            name_ = name,
	            bytes_ = bytes,
	        };
		}
		
		/// <summary>
		/// ウォームアップ
		/// </summary>
		public void warmup()
		{
			// Runs at most once, because a second call sees raw_ already set; bytes_ must be
			// non-null on the first call.
			if(this.raw_ == IntPtr.Zero)
			{ // パスから作られたものなら
				IntPtr raw = System.Runtime.InteropServices.Marshal.AllocHGlobal(this.bytes_.Length);
				System.Runtime.InteropServices.Marshal.Copy(this.bytes_, 0, raw, this.bytes_.Length);
				
				//--------------------------------------------------
				
				//ポインタ参照に変える
				//-------
				
				this.raw_ = raw;
				// From here on bytes returns null, so readers must check raw first.
				this.bytes_ = null; // データを開放し、メモリを圧迫しない
			}
		}
	}
}
