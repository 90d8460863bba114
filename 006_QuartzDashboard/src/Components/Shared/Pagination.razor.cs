/*
 * Renders Prev, numbered and Next buttons for a paged list, showing at most five page numbers
 * around the current page. The component keeps no page state of its own. Clicks go through
 * ChangePageAsync to OnPageChanged, and the parent must pass the new CurrentPage back for the view
 * to move.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Quartz.Dashboard.Components.Shared;

public class Pagination : ComponentBase
{
    [Parameter]
    public int TotalItems { get; set; }

    [Parameter]
    public int PageSize { get; set; } = 25;

    [Parameter]
    public int CurrentPage { get; set; } = 1;

    [Parameter]
    public EventCallback<int> OnPageChanged { get; set; }

    /// <summary>
    /// Pages are rounded up with a minimum of one. For example, 101 items at 25 per page gives
    /// ceil(4.04) = 5, and zero items or a non-positive PageSize gives 1.
    /// </summary>
    private int TotalPages => PageSize <= 0 ? 1 : Math.Max(1, (int)Math.Ceiling(TotalItems / (double)PageSize));

    private IEnumerable<int> VisiblePages
    {
        get
        {
            // A window of two pages either side, clipped at the ends: page 5 of 10 shows 3 to 7,
            // and page 1 shows 1 to 3.
            int start = Math.Max(1, CurrentPage - 2);
            int end = Math.Min(TotalPages, CurrentPage + 2);

            var pages = new List<int>();
            for (int i = start; i <= end; i++)
            {
                pages.Add(i);
            }

            return pages;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A single page renders nothing at all, not even the nav element.
        if (TotalPages <= 1)
        {
            return;
        }

        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "qz-pagination");

        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        builder.AddAttribute(4, "class", "qz-button");
        builder.AddAttribute(5, "disabled", CurrentPage <= 1);
        // CurrentPage is read when the button is clicked, which gives the value from the latest
        // render.
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePageAsync(CurrentPage - 1)));
        builder.AddContent(7, "Prev");
        builder.CloseElement();

        foreach (int pageNumber in VisiblePages)
        {
            builder.OpenElement(8, "button");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "class", "qz-button " + (pageNumber == CurrentPage ? "qz-button-primary" : string.Empty));
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePageAsync(pageNumber)));
            builder.AddContent(12, pageNumber);
            builder.CloseElement();
        }

        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "type", "button");
        builder.AddAttribute(15, "class", "qz-button");
        builder.AddAttribute(16, "disabled", CurrentPage >= TotalPages);
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangePageAsync(CurrentPage + 1)));
        builder.AddContent(18, "Next");
        builder.CloseElement();

        builder.CloseElement();
    }

    private async Task ChangePageAsync(int page)
    {
        // Out-of-range and same-page requests are dropped, so clicking the current page never
        // raises the callback.
        if (page < 1 || page > TotalPages || page == CurrentPage)
        {
            return;
        }

        await OnPageChanged.InvokeAsync(page);
    }
}
