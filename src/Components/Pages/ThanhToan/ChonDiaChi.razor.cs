/*
 * Renders a modal address picker when the parent sets Visible and supplies an address list. Each
 * address becomes a clickable row. Clicking a row reports the chosen DiaChi through
 * OnAddressSelected and then asks the parent to close through OnClose, while the Đóng button only
 * asks to close. The component keeps no state of its own, so showing or hiding it depends entirely
 * on the parent updating Visible.
 */
using API.Models;
using API.Models.DTO;
using AutoMapper;
using Blazored.LocalStorage;
using JollyWeb.Service.IService;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.JSInterop;
using System.Text.Json;
using VNPAY_CS_ASPX;

namespace JollyWeb.Components.Pages.ThanhToan
{
    public class ChonDiaChi : ComponentBase
    {
        [Parameter]
        public bool Visible { get; set; }

        [Parameter]
        public List<DiaChi> Addresses { get; set; } = new List<DiaChi>();

        [Parameter]
        public EventCallback<DiaChi> OnAddressSelected { get; set; }

        [Parameter]
        public EventCallback OnClose { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The stylesheet link is added before the visibility check, so it is present even when
            // the picker renders nothing else.
            builder.AddMarkupContent(0, "<link href=\"css/ChonDiaChi.css    \" rel=\"stylesheet\">");
            if (!Visible || Addresses == null)
            {
                return;
            }

            builder.AddMarkupContent(1, "<div class=\"address-select-overlay\"></div>");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "address-select-box");
            builder.AddMarkupContent(4, "<h3 style=\"margin-top: 0; color: #ff9800;\">Chọn địa chỉ giao hàng</h3>");

            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "address-select-list");
            // An empty list still opens the box, with a placeholder line in place of rows.
            if (Addresses.Count == 0)
            {
                builder.AddMarkupContent(7, "<div style=\"color:#999;\">Khách hàng chưa có địa chỉ</div>");
            }
            else
            {
                foreach (var address in Addresses)
                {
                    // All rows share outer sequence 8, and RenderAddress wraps each one in its own
                    // region; with no keys, rows are matched by position between renders.
                    RenderAddress(builder, 8, address);
                }
            }
            builder.CloseElement();

            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "class", "close-address-select");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(12, "Đóng");
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenderAddress(RenderTreeBuilder builder, int sequence, DiaChi address)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "address-select-item");
            // The lambda captures this row's address, so each click passes its own DiaChi.
            builder.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectAddress(address)));

            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "address-icon");
            // TrangThai true marks the default address: it gets the house icon here and the Mặc
            // định badge below.
            builder.AddContent(5, address.TrangThai ? "🏠" : "📍");
            builder.CloseElement();

            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "address-details");

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "address-label");
            builder.AddContent(10, address.DiaChiCuThe);
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "address-text");
            builder.AddContent(13, $"{address.DiaChiCuThe}, {address.XaPhuong}, {address.QuanHuyen}, {address.Tinh}");
            builder.CloseElement();

            if (address.TrangThai)
            {
                builder.AddMarkupContent(14, "<span class=\"address-default\">Mặc định</span>");
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }

        /// <summary>
        /// The selection callback is awaited before closing, so the parent already has the chosen
        /// address when it is asked to hide the picker.
        /// </summary>
        private async Task SelectAddress(DiaChi diaChi)
        {
            await OnAddressSelected.InvokeAsync(diaChi);
            await OnClose.InvokeAsync();
        }

        private async Task Close()
        {
            await OnClose.InvokeAsync();
        }
    }
}
