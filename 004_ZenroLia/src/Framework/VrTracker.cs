using System.Windows;
using System.Numerics;
using ZenroLia.Model;
using ZenroLia.ViewModels;

namespace ZenroLia.Framework;
