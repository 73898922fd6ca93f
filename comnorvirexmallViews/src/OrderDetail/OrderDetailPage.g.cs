using System.Linq;
using System.Reflection;

namespace com.norvirex.mall.Views.OrderDetail {
    public partial class OrderDetailPage : global::Xamarin.Forms.ContentPage {
        private sealed partial class DataTemplateLoader {
        internal object LoadDataTemplate() {
			var nameScope = new global::Xamarin.Forms.Internals.NameScope();
			var cell1 = new global::Xamarin.Forms.ViewCell();
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(cell1, nameScope);
			var grid2 = new global::Xamarin.Forms.Grid() {
				HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand, 
				VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand, 
				ColumnSpacing = 1, 
				RowSpacing = 5, 
				Padding = new global::Xamarin.Forms.Thickness(10, 0, 0, 0)
			};
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(grid2, nameScope);
			var rowdefinition1 = new global::Xamarin.Forms.RowDefinition();
			rowdefinition1.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("25"));
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(rowdefinition1, nameScope);
			grid2.RowDefinitions.Add(rowdefinition1);
			var rowdefinition2 = new global::Xamarin.Forms.RowDefinition();
			rowdefinition2.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("25"));
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(rowdefinition2, nameScope);
			grid2.RowDefinitions.Add(rowdefinition2);
			var rowdefinition3 = new global::Xamarin.Forms.RowDefinition();
			rowdefinition3.SetValue(global::Xamarin.Forms.RowDefinition.HeightProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("1"));
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(rowdefinition3, nameScope);
			grid2.RowDefinitions.Add(rowdefinition3);
			var columndefinition1 = new global::Xamarin.Forms.ColumnDefinition();
			columndefinition1.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(columndefinition1, nameScope);
			grid2.ColumnDefinitions.Add(columndefinition1);
			var columndefinition2 = new global::Xamarin.Forms.ColumnDefinition();
			columndefinition2.SetValue(global::Xamarin.Forms.ColumnDefinition.WidthProperty, new global::Xamarin.Forms.GridLengthTypeConverter().ConvertFromInvariantString("*"));
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(columndefinition2, nameScope);
			grid2.ColumnDefinitions.Add(columndefinition2);
			var label1 = new global::Xamarin.Forms.Label() {
				TextColor = global::Xamarin.Forms.Color.Black, 
				FontSize = com.norvirex.mall.Controls.Style.FontSize
			};
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(label1, nameScope);
			label1.SetBinding(global::Xamarin.Forms.Label.TextProperty, ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)new global::Xamarin.Forms.Xaml.BindingExtension() {
				Path = "NAME"
			}).ProvideValue(CreateServiceProvider(new object[] {
				label1, 
				grid2, 
				cell1, 
				}.Concat(parentValues).ToArray(), global::Xamarin.Forms.Label.TextProperty, nameScope, 203, 49)));
			label1.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, global::com.norvirex.mall.Controls.Style.FontSize);
			label1.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.Black);
			label1.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
			label1.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
			label1.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Start);
			label1.SetValue(global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.End);
			grid2.Children.Add(label1);
			var label2 = new global::Xamarin.Forms.Label() {
				TextColor = global::Xamarin.Forms.Color.Black, 
				FontSize = com.norvirex.mall.Controls.Style.FontSize
			};
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(label2, nameScope);
			label2.SetBinding(global::Xamarin.Forms.Label.TextProperty, ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)new global::Xamarin.Forms.Xaml.BindingExtension() {
				Path = "Mobile"
			}).ProvideValue(CreateServiceProvider(new object[] {
				label2, 
				grid2, 
				cell1, 
				}.Concat(parentValues).ToArray(), global::Xamarin.Forms.Label.TextProperty, nameScope, 204, 49)));
			label2.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, global::com.norvirex.mall.Controls.Style.FontSize);
			label2.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.Black);
			label2.SetValue(global::Xamarin.Forms.Grid.RowProperty, 0);
			label2.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 1);
			label2.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Start);
			label2.SetValue(global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.End);
			grid2.Children.Add(label2);
			var label3 = new global::Xamarin.Forms.Label() {
				TextColor = global::Xamarin.Forms.Color.Black
			};
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(label3, nameScope);
			label3.SetBinding(global::Xamarin.Forms.Label.TextProperty, ((global::Xamarin.Forms.Xaml.IMarkupExtension<global::Xamarin.Forms.BindingBase>)new global::Xamarin.Forms.Xaml.BindingExtension() {
				Path = "AddressDesc"
			}).ProvideValue(CreateServiceProvider(new object[] {
				label3, 
				grid2, 
				cell1, 
				}.Concat(parentValues).ToArray(), global::Xamarin.Forms.Label.TextProperty, nameScope, 205, 49)));
			label3.SetValue(global::Xamarin.Forms.Label.FontSizeProperty, global::com.norvirex.mall.Controls.Style.FontSize);
			label3.SetValue(global::Xamarin.Forms.Label.TextColorProperty, global::Xamarin.Forms.Color.Black);
			label3.SetValue(global::Xamarin.Forms.Grid.RowProperty, 1);
			label3.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
			label3.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
			label3.SetValue(global::Xamarin.Forms.View.HorizontalOptionsProperty, global::Xamarin.Forms.LayoutOptions.FillAndExpand);
			label3.SetValue(global::Xamarin.Forms.View.VerticalOptionsProperty, global::Xamarin.Forms.LayoutOptions.StartAndExpand);
			label3.SetValue(global::Xamarin.Forms.Label.HorizontalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Start);
			label3.SetValue(global::Xamarin.Forms.Label.VerticalTextAlignmentProperty, global::Xamarin.Forms.TextAlignment.Start);
			grid2.Children.Add(label3);
			var label4 = new global::Xamarin.Forms.Label() {
				BackgroundColor = global::Xamarin.Forms.Color.Silver, 
				HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand, 
				VerticalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand, 
				FontSize = com.norvirex.mall.Controls.Style.FontSize
			};
			global::Xamarin.Forms.Internals.NameScope.SetNameScope(label4, nameScope);
			label4.SetValue(global::Xamarin.Forms.Grid.RowProperty, 2);
			label4.SetValue(global::Xamarin.Forms.Grid.ColumnProperty, 0);
			label4.SetValue(global::Xamarin.Forms.Grid.ColumnSpanProperty, 2);
			grid2.Children.Add(label4);
			cell1.View = grid2;
			return cell1;
		}

        private static global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider CreateServiceProvider(object[] targets, global::Xamarin.Forms.BindableProperty property, global::Xamarin.Forms.Internals.NameScope nameScope, int line, int position) {
			var serviceProvider = new global::Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
			serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IProvideValueTarget), new global::Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(targets, property));
			serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.Internals.INameScopeProvider), new global::Xamarin.Forms.Xaml.Internals.NameScopeProvider() {
				NameScope = nameScope
			});
			var namespaceResolver = new global::Xamarin.Forms.Xaml.Internals.XmlNamespaceResolver();
			namespaceResolver.Add("", "http://xamarin.com/schemas/2014/forms");
			namespaceResolver.Add("x", "http://schemas.microsoft.com/winfx/2009/xaml");
			namespaceResolver.Add("ctns", "clr-namespace:com.norvirex.mall.Controls;assembly=com.norvirex.mall");
			serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXamlTypeResolver), new global::Xamarin.Forms.Xaml.Internals.XamlTypeResolver(namespaceResolver, typeof(global::com.norvirex.mall.Views.OrderDetail.OrderDetailPage).GetTypeInfo().Assembly));
			serviceProvider.Add(typeof(global::Xamarin.Forms.Xaml.IXmlLineInfoProvider), new global::Xamarin.Forms.Xaml.Internals.XmlLineInfoProvider(new global::Xamarin.Forms.Xaml.XmlLineInfo(line, position)));
			return serviceProvider;
		}
        }
    }
}
