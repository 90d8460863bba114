// Clipboard helper the key badges call; resolves to true once the text is copied.
window.quartzDashboardClipboard = {
    copyText: async function (text) {
        try {
            await navigator.clipboard.writeText(text);
            return true;
        } catch (e) {
            return false;
        }
    }
};
