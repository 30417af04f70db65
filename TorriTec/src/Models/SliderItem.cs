/*
 * Holds one slide: an image or video address, a loading image and a type flag.
 */
using System;

namespace TorriTec.Models
{
    public class SliderItem
    {
        public string PictureLoading { get; set; }

        public string Picture { get; set; }
        /// <summary>
        /// 1 = Video, Other=0
        /// </summary>
        public int Type { get; set; }
    }
}
