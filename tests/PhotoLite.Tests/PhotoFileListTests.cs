using System.Collections.Generic;
using PhotoFileListData;
using Xunit;

namespace PhotoLite.Tests
{
    public class PhotoFileListTests
    {
        /// <summary>
        /// Reading the EXIF data sets the capture date on a listed photo; a binding to it refreshes
        /// only when the change is raised under the property's own name.
        /// </summary>
        [Fact]
        public void CaptureDateChangeIsRaisedUnderItsPropertyName()
        {
            PhotoFileListItem oItem = new PhotoFileListItem();
            List<string> lstChanged = new List<string>();
            oItem.PropertyChanged += (sender, e) => lstChanged.Add(e.PropertyName);

            oItem.FileCaptureDate = "14.12.2026";

            Assert.Equal(new[] { "FileCaptureDate" }, lstChanged);
        }
    }
}
