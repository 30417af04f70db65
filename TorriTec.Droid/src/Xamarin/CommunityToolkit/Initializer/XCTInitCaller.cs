using System;

using Xamarin.CommunityToolkit.Helpers;

namespace Xamarin.CommunityToolkit.Initializer
{
    // Type is internal so we aren't publically exposing this
    internal sealed class XCTInitCaller
    {
        /// <summary>
        /// CallInit is called via a method in the generated _XCTInitializer.cs.
        /// This initializes the XCT library for the Xamarin.Android platform.
        /// </summary>
        public void CallInit() => XCT.Init();
    }
}
