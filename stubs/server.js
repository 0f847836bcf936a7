// Stand-in for the site's PHP back end: serves the site, and does the back end's work for the
// calls the scripts make. Blobs are files under the data folder, served at /data/ (ThemeBase.AppUri).
// Settings: PORT (8080) and DATA (./data); a new data folder gets a page list with home and admin.
const http = require('http'), fs = require('fs'), path = require('path');
const { Jimp } = require('jimp');

const root = path.join(__dirname, '..'), site = path.join(root, 'site');
const types = { '.html': 'text/html', '.js': 'text/javascript', '.css': 'text/css', '.png': 'image/png', '.jpg': 'image/jpeg', '.jpeg': 'image/jpeg', '.gif': 'image/gif' };
const read = req => new Promise(done => { const b = []; req.on('data', c => b.push(c)).on('end', () => done(Buffer.concat(b))); });

function serve(data) {
  const inData = p => {
    const f = path.join(data, p);
    if (!f.startsWith(data)) throw new Error('outside the data folder: ' + p);
    return f;
  };
  const write = (f, content) => { fs.mkdirSync(path.dirname(f), { recursive: true }); fs.writeFileSync(f, content); };
  return http.createServer(async (req, res) => {
    const url = new URL(req.url, 'http://localhost'), q = url.searchParams, p = decodeURIComponent(url.pathname);
    const send = (code, body, headers) => { res.writeHead(code, headers); res.end(body); };
    const ok = () => send(200, '{}', { 'Content-Type': 'application/json' });
    try {
      const body = await read(req);
      if (p === '/data/file.php' && req.method === 'POST') {
        const f = new URLSearchParams(body.toString());
        const file = () => inData(path.join(f.get('partitionKey'), f.get('rowKey')));
        if (f.get('op') === 'store') {
          if (f.get('backup') === 'true' && fs.existsSync(file())) fs.copyFileSync(file(), file() + '.bak');
          write(file(), f.get('content'));
        } else if (f.get('op') === 'delete') fs.rmSync(file(), { force: true });
        else if (f.get('op') === 'empty') {
          const dir = inData(f.get('path'));
          for (const e of fs.existsSync(dir) ? fs.readdirSync(dir, { withFileTypes: true }) : [])
            if (e.isFile() || f.get('recursive') === 'true') fs.rmSync(path.join(dir, e.name), { recursive: true });
        } else return send(404, 'no such op');
        return ok();
      }
      if (p === '/data/file.upload.php' && req.method === 'POST') {
        write(inData(q.get('file')), body);
        return ok();
      }
      if (p === '/data/file.thumbnail.php') {
        const source = q.get('source'), image = await Jimp.read(/^https?:/.test(source) ? source : inData(source));
        fs.mkdirSync(path.dirname(inData(q.get('file'))), { recursive: true });
        await image.resize({ w: +q.get('width') }).write(inData(q.get('file')));
        return ok();
      }
      if (p === '/@MasterVersion.txt')
        return send(200, '', { 'Last-Modified': fs.statSync(path.join(site, 'Scripts/ss.js')).mtime.toUTCString() });
      if (p === '/master.php') {
        // The package is the built scripts that master.html loads, in its order.
        const html = fs.readFileSync(path.join(site, 'master.html'), 'utf8');
        const js = [...html.matchAll(/src="(Scripts\/[^"]+)"/g)].map(m => fs.readFileSync(path.join(site, m[1]), 'utf8')).join('\n');
        fs.writeFileSync(path.join(site, 'Scripts/master.js'), js);
        return send(200, `console.info('Scripts/master.js rebuilt, ${js.length} characters');`, { 'Content-Type': 'text/javascript' });
      }
      const f = p.startsWith('/data/') ? inData(p.slice(6)) : path.join(p.startsWith('/node_modules/') ? root : site, p);
      if (fs.statSync(f).isDirectory())
        return send(200, JSON.stringify(fs.readdirSync(f)), { 'Content-Type': 'application/json' });
      send(200, fs.readFileSync(f), { 'Content-Type': types[path.extname(f)] || 'text/plain' });
    } catch (e) {
      send(404, String(e));
    }
  });
}

if (require.main === module) {
  const data = path.resolve(process.env.DATA || path.join(root, 'data')), port = +process.env.PORT || 8080;
  const pages = path.join(data, 'pg/gigs/Pages');
  if (!fs.existsSync(data)) {
    fs.mkdirSync(path.dirname(pages), { recursive: true });
    fs.writeFileSync(pages, JSON.stringify({ pages: {
      home: { Name: 'home', Face: 'Home', Visible: true },
      admin: { Name: 'admin', Face: 'Admin', Admin: true } } }, null, 2));
  }
  serve(data).listen(port, '127.0.0.1', () => console.log(`http://127.0.0.1:${port}/master.html`));
}
module.exports = { serve };
