/*
 * Plain data shapes for the stored page list: PageD holds one page, and PagesD holds pages keyed
 * by name. PreserveCase keeps the PageD field names exactly as written.
 */
using Nsb.Classes;
using System.Collections.Generic;
using System.Html;
using System.Runtime.CompilerServices;

namespace Pages.Classes
{
  [IgnoreNamespace]
  public sealed class PageD
  {
    [PreserveCase] public bool Admin;
    [PreserveCase] public string Class;
    [PreserveCase] public string Face;
    [PreserveCase] public string Name;
    [PreserveCase] public string Tests;
    [PreserveCase] public string Title;
    [PreserveCase] public bool Visible;
  } // PageD

  [IgnoreNamespace]
  public abstract class PagesD
  {
    public Dictionary<string, PageD> pages;
  } // PagesD
} // Pages.Classes
