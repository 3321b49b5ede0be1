/* Joins the page to the SmartFrame (the .NET object "dotnetbound"): each client object tag becomes a runtime
   client (its <param> children are the client's parameters), moves with the page, and takes part in Tab focus. */
(function (window, document) {
    if (window.smartFrameLoaded) { return; }
    window.smartFrameLoaded = true;

    function describe(element, withParams) {
        var rect = element.getBoundingClientRect();
        var update = {
            id: window.SmartFrameId.of(element),
            rect: { left: rect.left, top: rect.top, width: rect.width, height: rect.height },
            visible: window.getComputedStyle(element).display !== 'none'
        };
        if (withParams) {
            update.params = window.localjq(element).find('param').map(function () {
                return { name: this.getAttribute('name'), value: this.getAttribute('value') };
            }).toArray();
        }
        return update;
    }

    function describeAll(withParams) {
        return window.SmartFrameId.clients().map(function () { return describe(this, withParams); }).toArray();
    }

    /* The page elements Tab moves through: the focusable elements and the client object tags. */
    function tabStops() {
        return Array.prototype.slice.call(document.querySelectorAll('a[href], button, input, select, textarea, [tabindex], object'))
            .filter(function (element) { return !element.disabled && element.tabIndex >= 0; });
    }

    window.smartFrameReady(function () {
        var bound = window.dotnetbound;
        if (!bound) { return; }

        bound.NotifyClientsAdded(JSON.stringify(describeAll(true)));
        bound.SetViewPort(window.innerWidth, window.innerHeight);

        window.addEventListener('resize', function () {
            bound.SetViewPort(window.innerWidth, window.innerHeight);
            bound.NotifyClientsUpdated(JSON.stringify(describeAll(false)));
        });
        window.addEventListener('scroll', function () {
            bound.NotifyClientsUpdated(JSON.stringify(describeAll(false)));
        });
        window.addEventListener('unload', function () {
            bound.DisconnectClients();
        });

        /* Tab out of a client: focus the page element before or after its object tag; true when one took it. */
        bound.RegisterFocusCallback(function (id, direction) {
            var stops = tabStops();
            var client = window.SmartFrameId.clients().filter(function () { return window.SmartFrameId.of(this) === String(id); })[0];
            var iterator = new window.CyclicIterator(stops, stops.indexOf(client));
            var target = direction === 'Previous' ? iterator.previous() : iterator.next();
            if (!target || target === client) { return false; }
            target.focus();
            return true;
        });

        /* Tab into a client: hand focus to the runtime client of that object tag. */
        document.addEventListener('focusin', function (event) {
            var element = event.target;
            if (element && element.tagName === 'OBJECT' && element.getAttribute('classid') === window.SmartFrameId.classId) {
                var direction = event.relatedTarget && (event.relatedTarget.compareDocumentPosition(element) & 2) ? 'Previous' : 'Next';
                bound.GiveFocusToWpfClient(window.SmartFrameId.of(element), direction);
            }
        });
    });
})(window, document);
