/*
 * Plain data holder for one downloaded file with its size, crawl level, origin and status; Name
 * just returns SourceUri, and no setter raises change notifications.
 */
using Caliburn.Micro;
using NCollectorStudio.Repository.Core;

namespace NCollector.Model
{
	public class DownloadedFileModel : PropertyChangedBase
	{
		public string FullPath { get; set; }
		public long Length { get; set; }
		public int Level { get; set; }
		public string Extension { get; set; }
		public string SourceUri { get; set; }
		public string Referrer { get; set; }
        public string Name { get { return SourceUri; } }
        public SessionLinkStatus Status { get; set; }
        public string StatusText { get; set; }
	}
}
