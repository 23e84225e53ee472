<%@ Page Language="C#" Inherits="webstickies._Default" %>
<!DOCTYPE html>
<html>
<head>
    <title>Webstickies</title>
    <style>
        .note { position: absolute; width: 180px; padding: 4px; background: #fe8; border: 1px solid #cb4; cursor: move; }
        .note textarea { width: 172px; height: 90px; background: transparent; border: 0; }
        .note button { display: block; margin-left: auto; }
    </style>
</head>
<body>
    <form id="form1" runat="server">
        <button type="button" onclick="addNote()">New note</button>
    </form>
    <script>
        // The node whose notes this page shows
        var nodeId = 1;

        // Calls /base/ws/{method}/{arg}/.../{arg}.aspx and hands on the XML that it answers
        function callWs(segments, done) {
            var request = new XMLHttpRequest();
            request.open('GET', '/base/ws/' + segments.map(encodeURIComponent).join('/') + '.aspx');
            request.onload = function () { if (done) done(request.responseXML); };
            request.send();
        }

        // Shows a note and returns the function that saves it (a new note has id -1)
        function showNote(id, x, y, text) {
            var note = document.createElement('div');
            note.className = 'note';
            note.style.left = x + 'px';
            note.style.top = y + 'px';
            note.innerHTML = '<button type="button">x</button><textarea></textarea>';
            var textArea = note.lastChild;
            textArea.value = text;
            function save() {
                callWs(['savenote', id, note.offsetLeft, note.offsetTop, nodeId, textArea.value], function (xml) {
                    id = xml.getElementsByTagName('ws-note')[0].getAttribute('id');
                });
            }
            textArea.onchange = save;
            note.firstChild.onclick = function () {
                callWs(['deletenote', id]);
                note.remove();
            };
            note.onmousedown = function (down) {
                if (down.target != note) return;
                var dx = down.clientX - note.offsetLeft, dy = down.clientY - note.offsetTop;
                document.onmousemove = function (move) {
                    note.style.left = move.clientX - dx + 'px';
                    note.style.top = move.clientY - dy + 'px';
                };
                document.onmouseup = function () {
                    document.onmousemove = document.onmouseup = null;
                    save();
                };
            };
            document.body.appendChild(note);
            return save;
        }

        function addNote() {
            showNote(-1, 40, 60, '')();
        }

        callWs(['getnotes', nodeId], function (xml) {
            var notes = xml.getElementsByTagName('ws-note');
            for (var i = 0; i < notes.length; i++)
                showNote(notes[i].getAttribute('id'), notes[i].getAttribute('xPosition'), notes[i].getAttribute('yPosition'), notes[i].textContent);
        });
    </script>
</body>
</html>
