/* SmartFrame client ids: the object tags that host a runtime client are the ones with the client class id;
   each is known by its data-id attribute. */
(function (window) {
    window.SmartFrameId = {
        classId: 'CLSID:CFFE5E18-79B9-431C-8CE2-AE55A16E7C09',
        /* The client object tags that carry a data-id. */
        clients: function () {
            return window.localjq('object[classid="' + this.classId + '"]').filter(function () {
                return typeof window.localjq(this).data('id') !== 'undefined';
            });
        },
        /* The data-id of an object tag, as a string. */
        of: function (element) {
            return String(window.localjq(element).data('id'));
        }
    };
})(window);
