/*
 * Shows the detail page for one dish, addressed by the id in the route, and lets the user pick a
 * flavor, size and ingredient combination, then add it to the cart. LoadProduct fetches the dish's
 * variants through the detail service and keeps only those whose TrangThai is true. It then fills
 * the option lists, price range and image gallery that BuildRenderTree draws. Each option setter
 * calls ApplyFilters, which narrows the other lists and picks the matching variant once all three
 * options are set. AddToCart needs the customer id that OnAfterRenderAsync reads from browser
 * localStorage. It reads the cart through the API service, then either updates an existing line
 * with PUT or adds a new line with POST.
 */
using System.Globalization;
using System.Net.Http;
using API.Models;
using API.Models.DTO;
using AutoMapper;
using JollyWeb.Components.Pages.Account;
using JollyWeb.Service;
using JollyWeb.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace JollyWeb.Components.Pages.SanPham
{
    /// <summary>
    /// The route segment binds to the MonAnId parameter below as a string; it is passed unchanged
    /// to GetChiTiet.
    /// </summary>
    [Route("/ChiTietSanPham/{MonAnId}")]
    public class ChiTietSanPham : ComponentBase
    {
        [Inject]
        private IMapper _mapper { get; set; } = null!;

        [Inject]
        private IApiService apiService { get; set; } = null!;

        [Inject]
        private IChiTietMonAnService ChiTietMonAn { get; set; } = null!;

        [Inject]
        private IJSRuntime JSRuntime { get; set; } = null!;

        [Parameter]
        public string MonAnId { get; set; } = "";

        /// <summary>
        /// Holds every loaded variant of the dish whose TrangThai is true. Empty means the page
        /// shows the not-found message instead of the detail section.
        /// </summary>
        private List<ChiTietMonAnDTO> ChiTietList = new();
        /// <summary>
        /// Set only when all three options are chosen and a variant matches them. While it is null,
        /// the page shows a price range and hides the quantity and cart controls.
        /// </summary>
        private ChiTietMonAnDTO? selectedChiTiet;

        /// <summary>
        /// Sorted ascending, so the first and last entries are the lowest and highest price shown
        /// in the "Giá từ ... đến" range.
        /// </summary>
        private List<decimal> FilteredGia = new();
        private List<string> FilteredLoaiVi = new();
        private List<string> FilteredKichCo = new();
        private List<string> FilteredNguyenLieu = new();

        private List<string> displayedImages = new(); // Chỉ chứa ảnh thực sự từ DB
        private string? selectedImage;

        /// <summary>
        /// Backing fields for the three select boxes. LoadProduct writes these directly, so
        /// clearing them does not trigger ApplyFilters through the property setters.
        /// </summary>
        private string? _selectedLoaiVi;
        private string? _selectedKichCo;
        private string? _selectedNguyenLieu;
        /// <summary>
        /// Starts at 1. The +/- buttons keep it within 1 to the variant's Soluong, but typed input
        /// is not limited until AddToCart clamps it.
        /// </summary>
        private int selectedQuantity = 1;

        private string? ProductName;
        private string? ProductDescription;

        private bool isLoading = true;
        private bool showAuthModal = false;
        private string initialAuthTab = "login";
        /// <summary>
        /// Makes sure the localStorage read in OnAfterRenderAsync runs only once for the life of
        /// the component.
        /// </summary>
        private bool _hasInitialized = false;
        /// <summary>
        /// Customer id read from localStorage. It stays empty until after the first render, and it
        /// is null if the key is missing, so AddToCart treats both cases as not logged in.
        /// </summary>
        public string Id = "";
        private List<GioHangDTO> cartItems = new();

        /// <summary>
        /// Assigning a different value reruns ApplyFilters, so every option list, the price range,
        /// the images and the quantity refresh. Reassigning the same value does nothing.
        /// </summary>
        private string? selectedLoaiVi
        {
            get => _selectedLoaiVi;
            set
            {
                if (_selectedLoaiVi != value)
                {
                    _selectedLoaiVi = value;
                    ApplyFilters();
                }
            }
        }

        private string? selectedKichCo
        {
            get => _selectedKichCo;
            set
            {
                if (_selectedKichCo != value)
                {
                    _selectedKichCo = value;
                    ApplyFilters();
                }
            }
        }

        private string? selectedNguyenLieu
        {
            get => _selectedNguyenLieu;
            set
            {
                if (_selectedNguyenLieu != value)
                {
                    _selectedNguyenLieu = value;
                    ApplyFilters();
                }
            }
        }

        #region Render
        /// <summary>
        /// Builds the page by hand. Each sequence number is a fixed literal that marks a position
        /// in the tree, and the renderer diffs on these numbers, so they must stay constant and
        /// unique per position across all branches.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.AddMarkupContent(0, "<link href=\"css/ChiTietSanPham.css\" rel=\"stylesheet\">\r\n");
            builder.OpenComponent<PageTitle>(1);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(3, ProductName ?? "Chi tiết sản phẩm");
                title.AddContent(4, " - Jolly");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(5, "\r\n\r\n");
            builder.OpenElement(6, "main");

            // Has three states: a spinner while loading, the detail section when at least one
            // variant is loaded, and otherwise the not-found block with a link home.
            if (isLoading)
            {
                builder.AddMarkupContent(7, "<div class=\"loading-container\"><div class=\"loading-spinner\"></div>\r\n            <p>Đang tải sản phẩm...</p></div>");
            }
            else if (ChiTietList != null && ChiTietList.Any())
            {
                builder.OpenElement(8, "section");
                builder.AddAttribute(9, "class", "product-detail");
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "container content-container");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "container detail-container");

                // Ảnh chính và danh sách ảnh nhỏ
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "product-image");
                // Falls back to an external placeholder image whose text is the escaped product
                // name when no image path is selected.
                if (!string.IsNullOrEmpty(selectedImage))
                {
                    builder.OpenElement(16, "img");
                    builder.AddAttribute(17, "src", selectedImage);
                    builder.AddAttribute(18, "alt", ProductName);
                    builder.AddAttribute(19, "class", "main-image");
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(20, "img");
                    builder.AddAttribute(21, "src", "https://via.placeholder.com/500x500.png?text=" + Uri.EscapeDataString(ProductName));
                    builder.AddAttribute(22, "alt", ProductName);
                    builder.AddAttribute(23, "class", "main-image");
                    builder.CloseElement();
                }

                // Each thumbnail click sets selectedImage through ChangeImage. The thumbnail whose
                // path equals selectedImage gets the "active" class.
                if (displayedImages != null && displayedImages.Any())
                {
                    builder.OpenElement(24, "div");
                    builder.AddAttribute(25, "class", "thumbnail-list");
                    foreach (var img in displayedImages)
                    {
                        builder.OpenElement(26, "img");
                        builder.AddAttribute(27, "src", img);
                        builder.AddAttribute(28, "alt", ProductName);
                        builder.AddAttribute(29, "class", "thumbnail " + (selectedImage == img ? "active" : ""));
                        // The lambda captures the loop variable img. A foreach variable is fresh
                        // on each pass, so each thumbnail passes its own path.
                        builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangeImage(img)));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(31, "\r\n\r\n                    \r\n\r\n\r\n                    \r\n                    ");

                // Thông tin sản phẩm
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "product-info");
                builder.OpenElement(34, "h2");
                builder.AddAttribute(35, "class", "detail-title");
                builder.AddContent(36, ProductName);
                builder.CloseElement();

                if (selectedChiTiet != null)
                {
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "detail-price");
                    // A discount is shown only when GiaGiam is positive and below Gia. For
                    // example, Gia 50000 with GiaGiam 40000 shows a struck price and a sale price;
                    // GiaGiam 0 shows only Gia. Amounts use the N0 format of the current culture.
                    if (selectedChiTiet.GiaGiam > 0 && selectedChiTiet.GiaGiam < selectedChiTiet.Gia)
                    {
                        builder.OpenElement(39, "span");
                        builder.AddAttribute(40, "class", "original-price");
                        builder.AddContent(41, selectedChiTiet.Gia.ToString("N0"));
                        builder.AddMarkupContent(42, "₫");
                        builder.CloseElement();
                        builder.AddMarkupContent(43, "\r\n                                    ");
                        builder.OpenElement(44, "span");
                        builder.AddAttribute(45, "class", "sale-price");
                        builder.AddContent(46, selectedChiTiet.GiaGiam.ToString("N0"));
                        builder.AddMarkupContent(47, "₫");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(48, "span");
                        builder.AddMarkupContent(49, "Giá: ");
                        builder.AddContent(50, selectedChiTiet.Gia.ToString("N0"));
                        builder.AddMarkupContent(51, "₫");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(52, "div");
                    builder.AddAttribute(53, "class", "detail-price");
                    builder.OpenElement(54, "span");
                    builder.AddMarkupContent(55, "Giá từ: ");
                    // FirstOrDefault and LastOrDefault give 0 on an empty list. This happens when
                    // the current selection matches no variant, and the range then reads 0 to 0.
                    builder.AddContent(56, FilteredGia.FirstOrDefault().ToString("N0"));
                    builder.AddMarkupContent(57, "₫ đến ");
                    builder.AddContent(58, FilteredGia.LastOrDefault().ToString("N0"));
                    builder.AddMarkupContent(59, "₫");
                    builder.CloseElement();
                    builder.CloseElement();
                }

                if (!string.IsNullOrEmpty(ProductDescription))
                {
                    builder.OpenElement(60, "p");
                    builder.AddAttribute(61, "class", "detail-description");
                    builder.AddContent(62, ProductDescription);
                    builder.CloseElement();
                }

                builder.OpenElement(63, "div");
                builder.AddAttribute(64, "class", "options-container");

                // Hương vị
                builder.OpenElement(65, "div");
                builder.AddAttribute(66, "class", "option-group flavor-group");
                builder.AddMarkupContent(67, "<label class=\"option-label\"><span class=\"emoji\">📂</span>\r\n                                Hương vị:\r\n                            </label>\r\n                            ");
                builder.OpenElement(68, "div");
                builder.AddAttribute(69, "class", "select-wrapper");
                builder.OpenElement(70, "select");
                builder.AddAttribute(71, "class", "custom-select flavor-select");
                builder.AddAttribute(72, "Value", BindConverter.FormatValue(selectedLoaiVi));
                // The binder writes through the selectedLoaiVi property, so choosing an option
                // runs ApplyFilters. The first option has an empty value, which ApplyFilters
                // treats as "no selection".
                builder.AddAttribute(73, "onchange", EventCallback.Factory.CreateBinder(this, value => selectedLoaiVi = value, selectedLoaiVi));
                builder.SetUpdatesAttributeName("Value");
                builder.OpenElement(74, "option");
                builder.AddAttribute(75, "value");
                builder.AddMarkupContent(76, "-- Chọn hương vị --");
                builder.CloseElement();
                // FilteredLoaiVi lists only flavors that still fit the chosen size and ingredient,
                // so this list shrinks as other options are set.
                foreach (var loaiVi in FilteredLoaiVi)
                {
                    builder.OpenElement(77, "option");
                    builder.AddAttribute(78, "value", loaiVi);
                    builder.AddContent(79, loaiVi);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(80, "\r\n                                ");
                builder.AddMarkupContent(81, "<div class=\"select-arrow\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><polyline points=\"6,9 12,15 18,9\"></polyline></svg></div>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(82, "\r\n\r\n                        \r\n                        ");

                // Kích cỡ
                builder.OpenElement(83, "div");
                builder.AddAttribute(84, "class", "option-group size-group");
                builder.AddMarkupContent(85, "<label class=\"option-label\"><span class=\"emoji\">📏</span>\r\n                                Kích cỡ:\r\n                            </label>\r\n                            ");
                builder.OpenElement(86, "div");
                builder.AddAttribute(87, "class", "select-wrapper");
                builder.OpenElement(88, "select");
                builder.AddAttribute(89, "class", "custom-select size-select");
                builder.AddAttribute(90, "Value", BindConverter.FormatValue(selectedKichCo));
                builder.AddAttribute(91, "onchange", EventCallback.Factory.CreateBinder(this, value => selectedKichCo = value, selectedKichCo));
                builder.SetUpdatesAttributeName("Value");
                builder.OpenElement(92, "option");
                builder.AddAttribute(93, "value");
                builder.AddMarkupContent(94, "-- Chọn kích cỡ --");
                builder.CloseElement();
                foreach (var kichCo in FilteredKichCo)
                {
                    builder.OpenElement(95, "option");
                    builder.AddAttribute(96, "value", kichCo);
                    builder.AddContent(97, kichCo);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(98, "\r\n                                ");
                builder.AddMarkupContent(99, "<div class=\"select-arrow\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><polyline points=\"6,9 12,15 18,9\"></polyline></svg></div>");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(100, "\r\n\r\n                        \r\n                        ");

                // Nguyên liệu
                builder.OpenElement(101, "div");
                builder.AddAttribute(102, "class", "option-group material-group");
                builder.AddMarkupContent(103, "<label class=\"option-label\"><span class=\"emoji\">📦</span>\r\n                                Nguyên liệu:\r\n                            </label>\r\n                            ");
                builder.OpenElement(104, "div");
                builder.AddAttribute(105, "class", "select-wrapper");
                builder.OpenElement(106, "select");
                builder.AddAttribute(107, "class", "custom-select material-select");
                builder.AddAttribute(108, "Value", BindConverter.FormatValue(selectedNguyenLieu));
                builder.AddAttribute(109, "onchange", EventCallback.Factory.CreateBinder(this, value => selectedNguyenLieu = value, selectedNguyenLieu));
                builder.SetUpdatesAttributeName("Value");
                builder.OpenElement(110, "option");
                builder.AddAttribute(111, "value");
                builder.AddMarkupContent(112, "-- Chọn nguyên liệu --");
                builder.CloseElement();
                foreach (var nguyenLieu in FilteredNguyenLieu)
                {
                    builder.OpenElement(113, "option");
                    builder.AddAttribute(114, "value", nguyenLieu);
                    builder.AddContent(115, nguyenLieu);
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(116, "\r\n                                ");
                builder.AddMarkupContent(117, "<div class=\"select-arrow\"><svg width=\"20\" height=\"20\" viewBox=\"0 0 24 24\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"2\"><polyline points=\"6,9 12,15 18,9\"></polyline></svg></div>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();

                // Số lượng và nút thêm vào giỏ
                if (selectedChiTiet != null)
                {
                    // The quantity controls and cart button appear only after a full match has set
                    // selectedChiTiet.
                    builder.OpenElement(118, "div");
                    builder.AddAttribute(119, "class", "quantity-selector");
                    builder.AddMarkupContent(120, "<label>Số lượng:</label>\r\n                                ");
                    builder.OpenElement(121, "div");
                    builder.AddAttribute(122, "class", "quantity-controls");

                    builder.OpenElement(123, "button");
                    builder.AddAttribute(124, "type", "button");
                    builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DecreaseQuantity));
                    // The minus button is disabled at 1 and the plus button at the variant's
                    // stock. This mirrors the guards in DecreaseQuantity and IncreaseQuantity.
                    builder.AddAttribute(126, "disabled", selectedQuantity <= 1);
                    builder.AddContent(127, "-");
                    builder.CloseElement();
                    builder.AddMarkupContent(128, "\r\n                                    ");

                    builder.OpenElement(129, "input");
                    builder.AddAttribute(130, "type", "number");
                    builder.AddAttribute(131, "min", "1");
                    builder.AddAttribute(132, "max", selectedChiTiet.Soluong);
                    builder.AddAttribute(133, "value", BindConverter.FormatValue(selectedQuantity, CultureInfo.InvariantCulture));
                    // Parses the typed number with the invariant culture. The value is not clamped
                    // here, and the min/max attributes only hint to the browser.
                    builder.AddAttribute(134, "onchange", EventCallback.Factory.CreateBinder(this, value => selectedQuantity = value, selectedQuantity, CultureInfo.InvariantCulture));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.AddMarkupContent(135, "\r\n                                    ");

                    builder.OpenElement(136, "button");
                    builder.AddAttribute(137, "type", "button");
                    builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IncreaseQuantity));
                    builder.AddAttribute(139, "disabled", selectedQuantity >= selectedChiTiet.Soluong);
                    builder.AddContent(140, "+");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(141, "\r\n                                ");

                    builder.OpenElement(142, "span");
                    builder.AddAttribute(143, "class", "stock-info");
                    builder.AddContent(144, "(");
                    builder.AddContent(145, selectedChiTiet.Soluong);
                    builder.AddMarkupContent(146, " có sẵn)");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(147, "button");
                    builder.AddAttribute(148, "class", "add-to-cart");
                    builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddToCart));
                    // The button is disabled and reads "Hết hàng" when the variant is inactive or
                    // its Soluong is zero or below. Both conditions must be checked the same way
                    // for the label and the disabled state to agree.
                    builder.AddAttribute(150, "disabled", !selectedChiTiet.TrangThai || !(selectedChiTiet.Soluong > 0));
                    if (selectedChiTiet.TrangThai && selectedChiTiet.Soluong > 0)
                    {
                        builder.AddMarkupContent(151, "🛒 Thêm vào giỏ");
                    }
                    else
                    {
                        builder.AddMarkupContent(152, "❌ Hết hàng");
                    }
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            else
            {
                // Also shown after a failed load, because LoadProduct's catch leaves ChiTietList
                // empty.
                builder.AddMarkupContent(153, "<div class=\"error-container\"><h2>❌ Không tìm thấy sản phẩm</h2>\r\n            <p>Sản phẩm bạn đang tìm kiếm không tồn tại hoặc đã bị xóa.</p>\r\n            <a href=\"/\" class=\"btn-back\">🏠 Về trang chủ</a></div>");
            }

            builder.CloseElement();
            builder.AddMarkupContent(154, "\r\n");
            // The login/register modal is always in the tree and is shown or hidden by
            // showAuthModal. Closing it only clears the flag; InitialTab chooses which tab opens.
            builder.OpenComponent<AuthModal>(155);
            builder.AddComponentParameter(156, "Visible", showAuthModal);
            builder.AddComponentParameter(157, "OnClose", EventCallback.Factory.Create(this, () => showAuthModal = false));
            builder.AddComponentParameter(158, "InitialTab", initialAuthTab);
            builder.CloseComponent();
        }
        #endregion
        #region LifeCycle
        /// <summary>
        /// Blazor calls OnInitializedAsync and then OnParametersSetAsync on first load, so
        /// LoadProduct runs in both. OnParametersSetAsync also reloads when navigation changes
        /// MonAnId on the same component.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            await LoadProduct();
        }
        protected override async Task OnParametersSetAsync()
        {
            await LoadProduct();
        }
        /// <summary>
        /// JS interop with localStorage is done after rendering, so the customer id is not known
        /// during the first render.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Chỉ lấy Id trong lần render đầu tiên
            if (firstRender && !_hasInitialized)
            {
                // localStorage.getItem returns null for a missing key, and that null is stored in
                // Id as is.
                var Check = await JSRuntime.InvokeAsync<string>("localStorage.getItem", "KhachHangId");
                Id = Check;
                _hasInitialized = true;
                // Render lại UI sau khi có Id
                StateHasChanged();
            }
        }
        /// <summary>
        /// Resets the selection, loads and filters variants, and derives the option lists, price
        /// list, images and product texts. Any exception is swallowed and leaves an empty list, and
        /// the finally block always ends the loading state.
        /// </summary>
        private async Task LoadProduct()
        {
            isLoading = true;
            // Một món khác: bỏ lựa chọn của món trước
            _selectedLoaiVi = _selectedKichCo = _selectedNguyenLieu = null;
            selectedChiTiet = null;
            // Renders the spinner and the cleared selection before the awaits below.
            StateHasChanged();

            try
            {
                // Fixed 300 ms pause before the fetch. This keeps the spinner visible for at least
                // that long.
                await Task.Delay(300);

                // Only variants with TrangThai true are kept. Every variant shown, and so
                // selectedChiTiet, is active.
                ChiTietList = (await ChiTietMonAn.GetChiTiet(MonAnId))
                                .Where(x => x.TrangThai)
                                .ToList()
                              ?? new List<ChiTietMonAnDTO>();

                // Name and description come from the first variant. All three option lists start
                // unfiltered, with null or empty values removed and duplicates dropped.
                if (ChiTietList.Any())
                {
                    var first = ChiTietList.First();
                    ProductName = first.Ten;
                    ProductDescription = first.Mota;

                    FilteredLoaiVi = ChiTietList.Select(c => c.LoaiVi)
                                                .Where(v => !string.IsNullOrEmpty(v))
                                                .Distinct().ToList();
                    FilteredKichCo = ChiTietList.Select(c => c.KichCo)
                                                .Where(v => !string.IsNullOrEmpty(v))
                                                .Distinct().ToList();
                    FilteredNguyenLieu = ChiTietList.Select(c => c.NguyenLieu)
                                                    .Where(v => !string.IsNullOrEmpty(v))
                                                    .Distinct().ToList();
                    // The initial price list uses the full Gia of every variant, without discounts
                    // or duplicate removal. Once a selection changes, ApplyFilters replaces it
                    // with distinct effective prices.
                    FilteredGia = ChiTietList
                    .OrderBy(x => x.Gia)
                    .Select(c => c.Gia)      
                    .ToList();

                    // Ảnh ban đầu: luôn lấy từ DB
                    displayedImages = ChiTietList.SelectMany(c => c.DanhSachAnh ?? new List<AnhDTO>())
                                                 .Select(a => a.DuongDan)
                                                 .DistinctBy(x => x)
                                                 .ToList();
                }

                selectedImage = displayedImages.FirstOrDefault(); // fallback placeholder nếu DB trống
            }
            catch
            {
                // On failure only the list is cleared. The render then shows the not-found block
                // whatever the other fields hold.
                ChiTietList = new();
            }
            finally
            {
                isLoading = false;
                StateHasChanged();
            }
        }

        private void OnFilterChanged(ChangeEventArgs e)
        {
            ApplyFilters();
        }

        /// <summary>
        /// Recomputes the page state from the three selections. Each option list is filtered only
        /// by the other two selections, never by its own, so the user can still switch within a
        /// list. For example, with variants (A, S, X), (A, L, Y), (B, S, Y) and size S chosen,
        /// flavors become {A, B}, ingredients {X, Y}, and sizes stay {S, L}.
        /// </summary>
        private void ApplyFilters()
        {
            // Applies all three selections. It drives only the price list; the option lists below
            // are built from ChiTietList directly.
            var query = ChiTietList.AsEnumerable();

            if (!string.IsNullOrEmpty(selectedLoaiVi)) query = query.Where(c => c.LoaiVi == selectedLoaiVi);
            if (!string.IsNullOrEmpty(selectedKichCo)) query = query.Where(c => c.KichCo == selectedKichCo);
            if (!string.IsNullOrEmpty(selectedNguyenLieu)) query = query.Where(c => c.NguyenLieu == selectedNguyenLieu);

            FilteredLoaiVi = ChiTietList
                .Where(c => (string.IsNullOrEmpty(selectedKichCo) || c.KichCo == selectedKichCo)
                            && (string.IsNullOrEmpty(selectedNguyenLieu) || c.NguyenLieu == selectedNguyenLieu))
                .Select(c => c.LoaiVi)
                .Where(v => !string.IsNullOrEmpty(v))
                .Distinct().ToList();

            FilteredKichCo = ChiTietList
                .Where(c => (string.IsNullOrEmpty(selectedLoaiVi) || c.LoaiVi == selectedLoaiVi)
                            && (string.IsNullOrEmpty(selectedNguyenLieu) || c.NguyenLieu == selectedNguyenLieu))
                .Select(c => c.KichCo)
                .Where(v => !string.IsNullOrEmpty(v))
                .Distinct().ToList();

            FilteredNguyenLieu = ChiTietList
                .Where(c => (string.IsNullOrEmpty(selectedLoaiVi) || c.LoaiVi == selectedLoaiVi)
                            && (string.IsNullOrEmpty(selectedKichCo) || c.KichCo == selectedKichCo))
                .Select(c => c.NguyenLieu)
                .Where(v => !string.IsNullOrEmpty(v))
                .Distinct().ToList();

            // Uses the effective price, the discount when 0 < GiaGiam < Gia and otherwise Gia,
            // with duplicates removed and sorted. For example, prices 50000/40000 and 45000/0 give
            // [40000, 45000].
            FilteredGia = query
                .Select(c => c.GiaGiam > 0 && c.GiaGiam < c.Gia ? c.GiaGiam : c.Gia)
                .Distinct().OrderBy(g => g).ToList();

            // A variant is picked only when all three options are set. If the variant list has no
            // such combination, selectedChiTiet becomes null and the image list becomes empty.
            if (!string.IsNullOrEmpty(selectedLoaiVi)
                && !string.IsNullOrEmpty(selectedKichCo)
                && !string.IsNullOrEmpty(selectedNguyenLieu))
            {
                selectedChiTiet = ChiTietList.FirstOrDefault(c =>
                    c.LoaiVi == selectedLoaiVi &&
                    c.KichCo == selectedKichCo &&
                    c.NguyenLieu == selectedNguyenLieu);

                // When a variant matches, only that variant's own images are shown, and duplicates
                // are not removed here.
                displayedImages = selectedChiTiet?.DanhSachAnh?.Select(a => a.DuongDan).ToList() ?? new List<string>();
            }
            else
            {
                // With an incomplete selection, all images from every variant are shown again,
                // which undoes an earlier narrowing.
                selectedChiTiet = null;
                // khi không chọn đủ, lấy tất cả ảnh từ DB để hiển thị
                displayedImages = ChiTietList.SelectMany(c => c.DanhSachAnh ?? new List<AnhDTO>())
                                             .Select(a => a.DuongDan)
                                             .Distinct().ToList();
            }

            // Each filter change resets the main image to the first available path, or null so the
            // placeholder is used. The quantity also goes back to 1, so a count chosen for one
            // variant never carries over to another.
            selectedImage = displayedImages.FirstOrDefault();
            selectedQuantity = 1;
        }
        #endregion
        #region Action
        /// <summary>
        /// Does nothing without a selected variant or once the quantity reaches its stock.
        /// </summary>
        private void IncreaseQuantity()
        {
            if (selectedChiTiet != null && selectedQuantity < selectedChiTiet.Soluong)
            {
                selectedQuantity++;
            }
        }

        private void DecreaseQuantity()
        {
            if (selectedQuantity > 1)
            {
                selectedQuantity--;
            }
        }
        private void ShowAuthModal(string tab)
        {
            initialAuthTab = tab;
            showAuthModal = true;
        }
        /// <summary>
        /// Runs only with a selected variant. Without a customer id it opens the login tab of the
        /// auth modal instead. With an id, it merges into an existing cart line for the same
        /// variant, or else posts a new line.
        /// </summary>
        private async Task AddToCart()
        {
            if (selectedChiTiet != null)
            {
                if (!string.IsNullOrEmpty(Id))
                {
                    // Clamps the quantity to the range 1 to stock, and the lower bound wins. For
                    // example, 10 with stock 4 gives 4, and -3 gives 1.
                    selectedQuantity = Math.Max(1, Math.Min(selectedQuantity, selectedChiTiet.Soluong));
                    // ✅ Lấy danh sách giỏ hàng
                    var cart = await apiService.GetAsync<List<GioHangDTO>>("GioHang");
                    // Fetches the whole cart resource and keeps this customer's lines on the
                    // client. A null response is treated as an empty cart.
                    cartItems = cart?.Where(x => x.KhachHangid == Id).ToList() ?? new();

                    // ✅ Tìm sản phẩm trùng
                    var existingItem = cartItems.FirstOrDefault(c =>
                        c.ChiTietMonAnId == selectedChiTiet.Id);

                    // Lines are matched by variant id. When a match exists, the new quantity adds
                    // to the stored one and is capped at stock. For example, 3 in the cart plus 2
                    // with stock 4 gives 4.
                    if (existingItem != null)
                    {
                        // 👉 Cộng thêm số lượng
                        int newQty = existingItem.Soluong + selectedQuantity;

                        if (newQty > selectedChiTiet.Soluong)
                            newQty = selectedChiTiet.Soluong;

                        existingItem.Soluong = newQty;
                        // The total is recomputed from the capped quantity times GiaBan. The DTO
                        // is mapped to the API model before the PUT.
                        existingItem.TongGia = existingItem.Soluong * selectedChiTiet.GiaBan;

                        // PUT để update
                        bool updated = await apiService.PutAsync("GioHang", _mapper.Map<API.Models.GioHang>(existingItem));
                        // An alert is shown only when the update succeeds. A failed PUT gives the
                        // user no message.
                        if (updated)
                        {
                            await JSRuntime.InvokeVoidAsync("alert",
                                $"Đã cập nhật giỏ hàng: {existingItem.Soluong} sản phẩm {ProductName} ({selectedChiTiet.LoaiVi} {selectedChiTiet.KichCo} {selectedChiTiet.NguyenLieu})");
                        }
                    }
                    else
                    {
                        // 👉 Thêm mới
                        var newItem = new GioHangDTO
                        {
                            ChiTietMonAnId = selectedChiTiet.Id,
                            Soluong = selectedQuantity,
                            KhachHangid = Id,
                            TongGia = selectedChiTiet.GiaBan * selectedQuantity,
                        };

                        // Posts the mapped model and treats a null result as failure. That case
                        // shows the error alert below.
                        var addItem = await apiService.PostAsync<API.Models.GioHang, API.Models.GioHang>(
                            "GioHang", _mapper.Map<API.Models.GioHang>(newItem));

                        if (addItem != null)
                        {
                            await JSRuntime.InvokeVoidAsync("alert",
                                $"Đã thêm {selectedQuantity} {ProductName} ({selectedChiTiet.LoaiVi} {selectedChiTiet.KichCo} {selectedChiTiet.NguyenLieu}) vào giỏ hàng!");
                        }
                        else
                        {
                            await JSRuntime.InvokeVoidAsync("alert", "Lỗi khi thêm vào giỏ hàng!");
                        }
                    }
                }
                else
                {
                    // Opens the auth modal on the login tab. The quantity and cart are left
                    // untouched.
                    ShowAuthModal("login");
                }
            }
        }


        /// <summary>
        /// Changes only the main image. The thumbnail list and the selection stay as they are.
        /// </summary>
        private void ChangeImage(string duongDan)
        {
            selectedImage = duongDan;
        }
        #endregion
    }
}
