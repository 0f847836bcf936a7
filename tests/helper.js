// Starts the stand-in server with a fresh data folder, and Chromium; pages are opened from master.html.
const { chromium } = require('playwright-core');
const { serve } = require('../stubs/server');
const fs = require('fs'), os = require('os'), path = require('path');

const sleep = ms => new Promise(done => setTimeout(done, ms));

exports.until = async (fn, ms = 5000) => {
  for (const start = Date.now(); Date.now() - start < ms; await sleep(50)) {
    const v = await Promise.resolve().then(fn).catch(() => null);
    if (v) return v;
  }
  throw new Error('timed out waiting for ' + fn);
};

exports.listen = async data => {
  const server = serve(data).listen(0, '127.0.0.1');
  await new Promise(done => server.on('listening', done));
  return server;
};

exports.setup = async () => {
  const data = fs.realpathSync(fs.mkdtempSync(path.join(os.tmpdir(), 'data-')));
  const server = await exports.listen(data);
  const browser = await chromium.launch({ executablePath: '/usr/bin/chromium', args: ['--no-sandbox', '--disable-gpu',
    '--disable-background-networking', '--disable-component-update', '--disable-sync', '--no-first-run'] });
  const file = f => path.join(data, f);
  const site = `http://127.0.0.1:${server.address().port}/`;
  return {
    site, file,
    read: f => JSON.parse(fs.readFileSync(file(f), 'utf8')),
    write: (f, content) => { fs.mkdirSync(path.dirname(file(f)), { recursive: true }); fs.writeFileSync(file(f), content); },
    // A page list of home, admin and the pages named, in that order, with no backup.
    pages(...names) {
      fs.rmSync(file('pg/gigs/Pages.bak'), { force: true });
      const pages = { home: { Name: 'home', Face: 'Home', Visible: true }, admin: { Name: 'admin', Face: 'Admin', Admin: true } };
      for (const n of names) pages[n] = { Name: n, Face: 'Face ' + n, Visible: false, Admin: false };
      this.write('pg/gigs/Pages', JSON.stringify({ pages }));
    },
    names: () => Object.keys(JSON.parse(fs.readFileSync(file('pg/gigs/Pages'), 'utf8')).pages),
    async open(query = '', init) {
      const page = await browser.newPage();
      page.logs = [];
      page.on('console', m => page.logs.push(m.text()));
      page.on('pageerror', e => page.logs.push('pageerror ' + e.message));
      if (init) await page.addInitScript(init);
      await page.goto(site + 'master.html' + query);
      await page.waitForFunction(() => window.Master);
      return page;
    },
    // Opens the page manager from its link.
    async manager(page, ready = '#PageManager .done') {
      await page.click('text=pages');
      await page.waitForSelector(ready);
      return page;
    },
    close: () => Promise.all([browser.close(), new Promise(done => server.close(done))])
  };
};
