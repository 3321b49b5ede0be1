/* The session page: posts the user's keys, clicks and changes back to the session (with AJAX, so
   the screen part of the page is replaced by the next screen), with the field the action applies
   to and the field that has the focus. */
(function () {
    'use strict';

    /* The key names of the function keys' AidKey names; PF1 to PF24 are F1 to F24. */
    var aidKeys = { PgUp: 'PageUp', PgDown: 'PageDown', Print: 'PrintScreen' };
    var events = { click: '(OnClick)', dblclick: '(OnDblClick)', change: '(OnChange)', gotfocus: '(OnGotFocus)',
        mouseover: '(OnMouseEnter)', mouseout: '(OnMouseExit)', dropdown: '(OnDropDown)',
        selchanged: '(OnSelChanged)', selchanging: '(OnSelChanging)' };
    var busy = false;

    function closest(element, attribute) {
        while (element && element.getAttribute) {
            if (element.hasAttribute(attribute)) {
                return element;
            }
            element = element.parentNode;
        }
        return null;
    }

    function hasEvent(element, name) {
        var owner = closest(element, 'data-events');
        return owner && (' ' + owner.getAttribute('data-events') + ' ').indexOf(' ' + name + ' ') >= 0 ? owner : null;
    }

    /* The identity of an input: its screen, field ID and grid cell. */
    function identify(element) {
        var screen = closest(element, 'data-screen');
        var field = closest(element, 'data-id');
        var cell = closest(element, 'data-row');
        return {
            Screen: screen ? screen.getAttribute('data-screen') : 'TopScreen',
            ID: field ? parseInt(field.getAttribute('data-id'), 10) : -1,
            Row: cell ? parseInt(cell.getAttribute('data-row'), 10) : -1,
            Column: cell && cell.hasAttribute('data-column') ? parseInt(cell.getAttribute('data-column'), 10) : -1
        };
    }

    function setValue(form, name, value) {
        if (form.elements[name]) {
            form.elements[name].value = value;
        }
    }

    function post(action, element) {
        var form = document.getElementById('session-form');
        if (!form || busy) {
            return;
        }
        busy = true;
        setValue(form, 'Action', action);
        setValue(form, 'ActiveInput', JSON.stringify(identify(element || document.activeElement)));
        setValue(form, 'FocusedInput', JSON.stringify(identify(document.activeElement)));

        var request = new XMLHttpRequest();
        request.open('POST', form.action, true);
        request.setRequestHeader('Content-Type', 'application/x-www-form-urlencoded; charset=UTF-8');
        request.setRequestHeader('X-Requested-With', 'XMLHttpRequest');
        request.onload = function () {
            busy = false;
            var type = request.getResponseHeader('Content-Type') || '';
            if (type.indexOf('application/json') === 0) {
                var result = JSON.parse(request.responseText);
                window.location.href = result.redirect || window.location.href;
                return;
            }
            document.getElementById('session').innerHTML = request.responseText;
            focusFirst();
        };
        request.onerror = function () {
            busy = false;
            window.location.reload();
        };
        request.send(encode(form));
    }

    function encode(form) {
        var parts = [];
        for (var i = 0; i < form.elements.length; i++) {
            var input = form.elements[i];
            if (!input.name || input.disabled || ((input.type === 'checkbox' || input.type === 'radio') && !input.checked)) {
                continue;
            }
            parts.push(encodeURIComponent(input.name) + '=' + encodeURIComponent(input.value));
        }
        return parts.join('&');
    }

    function focusFirst() {
        var input = document.querySelector('#session-form .look-screen input:not([type=hidden]):not([disabled]):not([readonly])');
        if (input) {
            input.focus();
        }
    }

    document.addEventListener('keydown', function (e) {
        var key = null;
        if (e.key === 'Enter' && !(e.target && e.target.tagName === 'TEXTAREA')) {
            key = '{Enter}';
        } else if (/^F([1-9]|1[0-2])$/.test(e.key)) {
            key = '{F' + (parseInt(e.key.substring(1), 10) + (e.shiftKey ? 12 : 0)) + '}';
        } else if (e.key === 'PageUp' || e.key === 'PageDown') {
            key = '{' + e.key + '}';
        } else if (e.key === 'Escape') {
            key = e.shiftKey ? '{Attn}' : '{Reset}';
        }
        if (key) {
            e.preventDefault();
            post(key, e.target);
        }
    });

    document.addEventListener('click', function (e) {
        var target = e.target;
        var keyed = closest(target, 'data-key');
        var action = closest(target, 'data-action');
        var aid = closest(target, 'data-aidkey');
        var clicked = hasEvent(target, 'click');
        if (keyed) {
            e.preventDefault();
            post(keyed.getAttribute('data-key'), keyed);
        } else if (action) {
            e.preventDefault();
            post(action.getAttribute('data-action'), action);
        } else if (clicked) {
            e.preventDefault();
            post(events.click, clicked);
        } else if (aid) {
            e.preventDefault();
            var name = aid.getAttribute('data-aidkey');
            post('{' + (aidKeys[name] || name.replace(/^PF(?=\d)/, 'F')) + '}', aid);
        }
    });

    document.addEventListener('dblclick', function (e) {
        var owner = hasEvent(e.target, 'dblclick');
        if (owner) {
            post(events.dblclick, owner);
        }
    });

    document.addEventListener('change', function (e) {
        var owner = hasEvent(e.target, 'change');
        if (owner) {
            post(events.change, owner);
        }
    });

    if (document.readyState === 'loading') {
        document.addEventListener('DOMContentLoaded', focusFirst);
    } else {
        focusFirst();
    }
}());
