using System.Collections.Generic;
using Ixviro.Cooltweak.Configuration;

namespace Ixviro.Cooltweak.Common.Engine
{
	/// <summary>
	/// İşlem için belirlenen klasör ve directory bilgilerini tutar.
	/// </summary>
	public class EngineContext
	{
		/// <summary>
		/// Şuan motor tarafından yapılan operasyon, hangi dosyaya uygulanmakta, onun indisini tutar.
		/// </summary>
		public long FileIndex { get; set; }
		/// <summary>
		/// Uygulanacak dosya sayısı
		/// </summary>
		public long FileCount { get; set; }
		/// <summary>
		/// Operatörler tarafından kullanılacak dizin, daha önceden verilip verilmediğine bakılmadan atanır.
		/// </summary>
		public string TemporaryDirectory { get; set; }
		/// <summary>
		/// Bir önceki operatör çıktısıyla oluşturulan dizin.
		/// </summary>
		public string OperatorTemporaryDirectory { get; set; }
		/// <summary>
		/// Bundan önceki operasyonların sonuçları.
		/// </summary>
		public IList<OperationResult> PreviousOperationResults { get; set; }
		/// <summary>
		/// hedef dizini
		/// </summary>
		public string DestinationDirectoryPath { get; set; }
		/// <summary>
		/// çıktı dosya adı
		/// </summary>
		public string DestinationFileName { get; set; }
	}
	/// <summary>
	/// İşlem için belirlenen klasör ve directory bilgilerini tutar.
	/// </summary>
	public class EngineMultipleContext
	{
		/// <summary>
		/// Operatörler tarafından kullanılacak dizin, daha önceden verilip verilmediğine bakılmadan atanır.
		/// </summary>
		public string TemporaryDirectory { get; set; }
		/// <summary>
		/// Bir önceki operatör çıktısıyla oluşturulan dizin.
		/// </summary>
		public string OperatorTemporaryDirectory { get; set; }
		/// <summary>
		/// Bundan önceki operasyonların sonuçları.
		/// </summary>
		public IList<OperationResult> PreviousOperationResults { get; set; }
	}
}
