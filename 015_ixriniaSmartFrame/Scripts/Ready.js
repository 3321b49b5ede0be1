/* Runs a function once the document is parsed (at once when it already is). */
(function (window, document) {
    window.smartFrameReady = function (fn) {
        if (document.readyState === 'loading') {
            document.addEventListener('DOMContentLoaded', fn);
        } else {
            fn();
        }
    };
})(window, document);
