/*
 * Maps an aspect ratio chosen in an AspectRatioView to a fixed pixel resolution. The controller
 * subscribes to the view's OnAspectRatioChanged in its constructor, looks the ratio up in
 * AspectRatioData and raises OnResolutionChanged with the width and height. Dispose removes that
 * subscription.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AspectRatio
{
  public class AspectRatioController
  {
    private readonly AspectRatioView _view;
    private readonly AspectRatioData _data = new AspectRatioData();

    public Action<(int width, int height)> OnResolutionChanged;
    
    public AspectRatioController(AspectRatioView view)
    {
      _view = view;
      Subscribe();
    }
    
    private void Subscribe()
    {
      _view.OnAspectRatioChanged += HandleAspectRatioChanged;
    }
    
    private void HandleAspectRatioChanged(AspectRatio ratio)
    {
      var (width, height) = _data.GetResolution(ratio);
      OnResolutionChanged?.Invoke((width, height));
    }
    
    public void Dispose()
    {
      _view.OnAspectRatioChanged -= HandleAspectRatioChanged;
    }
  }
  
  public class AspectRatioData
  {
    private const int BaseWidth4K = 3840;
    private const int BaseHeight4K = 2160;

    /// <summary>
    /// Each size keeps 2160 or 3840 on one side, for example 4:3 is 2880×2160. A ratio with no
    /// entry here makes GetResolution throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<AspectRatio, (int, int)> Resolutions = new()
    {
      { AspectRatio.Ratio16x9, (BaseWidth4K, BaseHeight4K) },
      { AspectRatio.Ratio9x16, (BaseHeight4K, BaseWidth4K) },
      { AspectRatio.Ratio1x1, (BaseHeight4K, BaseHeight4K) },
      { AspectRatio.Ratio4x3, (2880, BaseHeight4K) },
      { AspectRatio.Ratio21x9, (BaseWidth4K, 1600) }
    };

    public (int width, int height) GetResolution(AspectRatio ratio)
    {
      return Resolutions[ratio];
    }
  }
}
