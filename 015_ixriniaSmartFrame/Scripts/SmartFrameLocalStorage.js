/* smartFrameLocalStorage: the Storage API (length, key, getItem, setItem, removeItem, clear) over the
   SmartFrame's INI-backed local storage (the .NET object "SmartFrame"). */
(function (window) {
    var frame = window.SmartFrame;
    if (!frame) { return; }
    var storage = {
        key: function (index) { return frame.LocalStorageGetKey(index); },
        getItem: function (key) { return frame.LocalStorageGetValue(String(key)); },
        setItem: function (key, value) { frame.LocalStorageSetItem(String(key), String(value)); },
        removeItem: function (key) { frame.LocalStorageRemoveItem(String(key)); },
        clear: function () { frame.LocalStorageClear(); }
    };
    Object.defineProperty(storage, 'length', { get: function () { return frame.LocalStorageGetLength(); } });
    window.smartFrameLocalStorage = storage;
})(window);
